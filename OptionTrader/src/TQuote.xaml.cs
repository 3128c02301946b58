/*
 * Shows an option chain as three side-by-side grids: strike prices in the middle, calls on one
 * side and puts on the other. The constructor seeds the settings file and then reads display
 * settings from it. It wraps the shared Common collections in sorted views, attaches mouse, scroll
 * and size handlers, and subscribes to named messages. Double-clicking a call or put cell opens
 * the order box for that row's symbol, and CalcMidPrice can derive a tick-aligned mid price.
 * Horizontal scrolling of the call and put panes is mirrored through the enableScrollSync flag.
 * ChangeMenuItem adjusts context menus by grid and scenario.
 */
using CommonControl;
using I4Framework;
using static I4Framework.Define;
using Order.Define;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI.Define;

namespace OptionTrader
{
	public partial class TQuote : UserControl
	{
		/// <summary>
		/// Last measured ActualWidth of the call scroll viewer. TQuote_SizeChanged compares against
		/// it so SetScrollBarVisibility runs only when that width changes; it starts at 0, so the
		/// first nonzero width triggers it.
		/// </summary>
		private double width_old;

		/// <summary>
		/// ChangeMenuItem reads this: null disables and greys the option-specific menu entries,
		/// non-null enables them.
		/// </summary>
		private OptionData temp_option_data;

		public bool noDisableCheckBox;

		public Worker_SaveColumnSetting worker_SaveColumnSetting;

		private Timer timer_UpdatePositionValue;

		private Timer timer_UpdateWorkBuySellQty;

		/// <summary>
		/// "0" turns horizontal scroll syncing off entirely; "1" syncs and snaps the other pane
		/// when one reaches its right end; any other value syncs without snapping.
		/// </summary>
		public string ColumnSync = "1";

		/// <summary>
		/// "1" mirrors the offset so the call and put panes scroll in opposite directions; any
		/// other value copies the offset unchanged.
		/// </summary>
		public string ColumnSymmetry = "1";

		/// <summary>
		/// Prop.AppRootPath is concatenated directly, so it has to end with a path separator for
		/// the file to land inside that folder.
		/// </summary>
		private string user_setting_file = Prop.AppRootPath + "UserSetting.ini";

		/// <summary>
		/// Re-entrancy guard for scroll mirroring: cleared while one pane drives the other, so the
		/// driven pane's own ScrollChanged does not push back, and set again at ApplicationIdle.
		/// </summary>
		private bool enableScrollSync = true;

		private string GreeksList = "";

		public ConcurrentQueue<string> SaveColumnSettingQueue = new ConcurrentQueue<string>();

		private bool first_time_quote_coming = true;

		private Queue<string> queue_UpdatePositionValue = new Queue<string>();

		private Queue<string> queue_UpdateWorkBuySellQty = new Queue<string>();

		public TQuote()
		{
			InitializeComponent();
			// Publishes this instance through the static self field, so a later TQuote replaces
			// the earlier one there.
			TQuote.self = this;
			// Runs before any ReadString below, so a new settings file already has its User
			// section written when those reads happen; keys still absent fall back to the defaults
			// passed to ReadString.
			SaveSettingToUserSetting();
			dataGrid_Price.FontSize = TQuote.fontsize;
			dataGrid_Call.FontSize = TQuote.fontsize;
			dataGrid_Put.FontSize = TQuote.fontsize;
			// The strike rows line up with their calls and puts: the three grids share one row height.
			dataGrid_Price.RowHeight = dataGrid_Call.RowHeight = dataGrid_Put.RowHeight = TQuote.rowhight;
			// This key comes from the OptionTrader section, unlike the User-section keys read
			// around it.
			Common.ShowSetPRIADJ = TCoreAPI.Util.ReadString("OptionTrader", "ShowSetPRIADJ", "1", this.user_setting_file, "utf-8", 1024);
			// "1" sorts ascending, "2" descending; any other value leaves all three views
			// unsorted.
			string a = TCoreAPI.Util.ReadString("User", "StrikePriceSortType", "1", this.user_setting_file, "utf-8", 1024);
			Common.BarValueShowHide = TCoreAPI.Util.ReadString("User", "TQuoteBarValueShowHide", "1", this.user_setting_file, "utf-8", 1024);
			Common.UpdateChangeColor = TCoreAPI.Util.ReadString("User", "TQuoteUpdateChangeColor", "0", this.user_setting_file, "utf-8", 1024);
			// Sorting is applied to ListCollectionView wrappers, so the shared Common collections
			// keep their own order. The price grid's DataContext is Common.enddata, separate from
			// its row source.
			TQuote.view1 = new ListCollectionView(Common.priceDatas);
			dataGrid_Price.ItemsSource = TQuote.view1;
			dataGrid_Price.DataContext = Common.enddata;
			TQuote.view2 = new ListCollectionView(Common.optionDatasCall);
			dataGrid_Call.ItemsSource = TQuote.view2;
			TQuote.view3 = new ListCollectionView(Common.optionDatasPut);
			dataGrid_Put.ItemsSource = TQuote.view3;
			if (a == "1")
			{
				// Price rows sort on Price and option rows on StrikePrice in the same direction,
				// so row i of each grid shows the same strike as long as the three collections
				// hold the same strikes.
				TQuote.view1.SortDescriptions.Add(new SortDescription("Price", ListSortDirection.Ascending));
				TQuote.view2.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
				TQuote.view3.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
			}
			else if (a == "2")
			{
				TQuote.view1.SortDescriptions.Add(new SortDescription("Price", ListSortDirection.Descending));
				TQuote.view2.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
				TQuote.view3.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
			}
			// Both borders share one click handler, while the call and put grids each get their
			// own handler per event.
			border_Call.MouseLeftButtonDown += border_CallPut_MouseLeftButtonDown;
			border_Put.MouseLeftButtonDown += border_CallPut_MouseLeftButtonDown;
			dataGrid_Price.SelectedCellsChanged += dataGrid_Price_SelectedCellsChanged;
			dataGrid_Call.SelectedCellsChanged += dataGrid_Call_SelectedCellsChanged;
			dataGrid_Put.SelectedCellsChanged += dataGrid_Put_SelectedCellsChanged;
			dataGrid_Price.MouseLeftButtonUp += dataGrid_Price_MouseLeftButtonUp;
			dataGrid_Call.MouseLeftButtonUp += dataGrid_Call_MouseLeftButtonUp;
			dataGrid_Put.MouseLeftButtonUp += dataGrid_Put_MouseLeftButtonUp;
			dataGrid_Price.MouseRightButtonUp += dataGrid_Price_MouseRightButtonUp;
			dataGrid_Call.MouseRightButtonUp += dataGrid_Call_MouseRightButtonUp;
			dataGrid_Put.MouseRightButtonUp += dataGrid_Put_MouseRightButtonUp;
			dataGrid_Price.ContextMenuOpening += dataGrid_Price_ContextMenuOpening;
			dataGrid_Call.ContextMenuOpening += dataGrid_Call_ContextMenuOpening;
			dataGrid_Put.ContextMenuOpening += dataGrid_Put_ContextMenuOpening;
			dataGrid_Call.MouseDoubleClick += CallDataGrid_MouseDoubleClick;
			dataGrid_Put.MouseDoubleClick += PutDataGrid_MouseDoubleClick;
			// Only the call and put scroll viewers are hooked; they drive the horizontal mirroring
			// below.
			scrollViewer_Call.ScrollChanged += scrollViewer_Call_ScrollChanged;
			scrollViewer_Put.ScrollChanged += scrollViewer_Put_ScrollChanged;
			base.SizeChanged += TQuote_SizeChanged;
			base.Loaded += TQuote_Loaded;
			this.ColumnSync = TCoreAPI.Util.ReadString("User", "ColumnSync", "1", this.user_setting_file, "utf-8", 1024);
			this.ColumnSymmetry = TCoreAPI.Util.ReadString("User", "ColumnSymmetry", "1", this.user_setting_file, "utf-8", 1024);
			Common.BarValuePropertyName = TCoreAPI.Util.ReadString("User", "BarValuePropertyName", "", this.user_setting_file, "utf-8", 1024);
			// Constructs a MainControl and keeps no reference to it.
			new MainControl(true, true);
			// Subscribes this control to each named message; the names cover orders, positions,
			// display settings, style, classification and exchange changes.
			Func.RegisterMessage(this, "OptionTrader_AddOrderToTQuote");
			Func.RegisterMessage(this, "OptionTrader_DeleteOrder");
			Func.RegisterMessage(this, "OptionTrader_DeleteAllOrder");
			Func.RegisterMessage(this, "OptionTrader_UnSubSymbols");
			Func.RegisterMessage(this, "OptionTrader_EnableBuySell");
			Func.RegisterMessage(this, "OptionTrader_DisableBuySell");
			Func.RegisterMessage(this, "OptionTrader_SetATM");
			Func.RegisterMessage(this, "OptionTrader_ChangeBarValue");
			Func.RegisterMessage(this, "OptionTrader_ClearBarValue");
			Func.RegisterMessage(this, "OptionTrader_ChangeStrikePriceSort");
			Func.RegisterMessage(this, "OptionTrader_ChangeColumnShowHide");
			Func.RegisterMessage(this, "OptionTrader_ChangeFontSize");
			Func.RegisterMessage(this, "OrderManager_UpdatePosition");
			Func.RegisterMessage(this, "OptionTrader_UpdateHV_W26");
			Func.RegisterMessage(this, "OptionTrader_ResetToDefault");
			Func.RegisterMessage(this, "OptionTrader_ChangeHeaderEndDate");
			Func.RegisterMessage(this, "ChangeStyle");
			Func.RegisterMessage(this, "OptionTrader_TQuoteClassificationsUpdate");
			Func.RegisterMessage(this, "OptionTrader_ChangeExchange");
			Func.RegisterMessage(this, "OrderManager_UpdateWorkBuySellQty");
			Func.RegisterMessage(this, "OptionTrader_UpdateWorkBuySellQty");
		}

		/// <summary>
		/// Seeds the settings file once. If the Default section already has a non-empty
		/// ColumnVisibleCall, it returns without writing; otherwise it copies app defaults into
		/// Default and current app values into User, key by key. Any exception is swallowed, which
		/// can leave the file partly written and the constructor reading its fallbacks.
		/// </summary>
		private void SaveSettingToUserSetting()
		{
			try
			{
				if (File.Exists(this.user_setting_file) && !string.IsNullOrEmpty(TCoreAPI.Util.ReadString("Default", "ColumnVisibleCall", "", this.user_setting_file, "utf-8", 1024)))
				{
					return;
				}
				string columnVisibleCall = Func.GetAppCommonDefaultProperty("ColumnVisibleCall", "").ToString();
				string columnVisiblePut = Func.GetAppCommonDefaultProperty("ColumnVisiblePut", "").ToString();
				string columnOrderCall = Func.GetAppCommonDefaultProperty("ColumnOrderCall", "").ToString();
				string columnOrderPut = Func.GetAppCommonDefaultProperty("ColumnOrderPut", "").ToString();
				string columnFontSize = Func.GetAppCommonDefaultProperty("ColumnFontSize", "").ToString();
				string columnSync = Func.GetAppCommonDefaultProperty("ColumnSync", "1").ToString();
				string columnSymmetry = Func.GetAppCommonDefaultProperty("ColumnSymmetry", "1").ToString();
				string strikePriceSortType = Func.GetAppCommonDefaultProperty("StrikePriceSortType", "1").ToString();
				string barValueShowHide = Func.GetAppCommonDefaultProperty("TQuoteBarValueShowHide", "1").ToString();
				// The fallback here is OpenInterest, while the constructor's own fallback for
				// BarValuePropertyName is empty.
				string barValuePropertyName = Func.GetAppCommonDefaultProperty("BarValuePropertyName", "OpenInterest").ToString();
				string updateChangeColor = Func.GetAppCommonDefaultProperty("TQuoteUpdateChangeColor", "0").ToString();
				TCoreAPI.Util.WriteString("Default", "ColumnVisibleCall", columnVisibleCall, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("Default", "ColumnVisiblePut", columnVisiblePut, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("Default", "ColumnOrderCall", columnOrderCall, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("Default", "ColumnOrderPut", columnOrderPut, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("Default", "ColumnFontSize", columnFontSize, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("Default", "ColumnSync", columnSync, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("Default", "ColumnSymmetry", columnSymmetry, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("Default", "StrikePriceSortType", strikePriceSortType, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("Default", "BarValueShowHide", barValueShowHide, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("Default", "BarValuePropertyName", barValuePropertyName, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("Default", "UpdateChangeColor", updateChangeColor, this.user_setting_file, "utf-8");
				// Second pass: current app properties, several with empty fallbacks, go to the
				// User section that the constructor reads next.
				columnVisibleCall = Func.GetAppCommonProperty("ColumnVisibleCall", "").ToString();
				columnVisiblePut = Func.GetAppCommonProperty("ColumnVisiblePut", "").ToString();
				columnOrderCall = Func.GetAppCommonProperty("ColumnOrderCall", "").ToString();
				columnOrderPut = Func.GetAppCommonProperty("ColumnOrderPut", "").ToString();
				columnFontSize = Func.GetAppCommonProperty("ColumnFontSize", "").ToString();
				columnSync = Func.GetAppCommonProperty("ColumnSync", "").ToString();
				columnSymmetry = Func.GetAppCommonProperty("ColumnSymmetry", "").ToString();
				strikePriceSortType = Func.GetAppCommonProperty("StrikePriceSortType", "").ToString();
				barValueShowHide = Func.GetAppCommonProperty("TQuoteBarValueShowHide", "1").ToString();
				barValuePropertyName = Func.GetAppCommonProperty("BarValuePropertyName", "OpenInterest").ToString();
				updateChangeColor = Func.GetAppCommonProperty("TQuoteUpdateChangeColor", "0").ToString();
				TCoreAPI.Util.WriteString("User", "ColumnVisibleCall", columnVisibleCall, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("User", "ColumnVisiblePut", columnVisiblePut, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("User", "ColumnOrderCall", columnOrderCall, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("User", "ColumnOrderPut", columnOrderPut, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("User", "ColumnFontSize", columnFontSize, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("User", "ColumnSync", columnSync, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("User", "ColumnSymmetry", columnSymmetry, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("User", "StrikePriceSortType", strikePriceSortType, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("User", "BarValueShowHide", barValueShowHide, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("User", "BarValuePropertyName", barValuePropertyName, this.user_setting_file, "utf-8");
				TCoreAPI.Util.WriteString("User", "UpdateChangeColor", updateChangeColor, this.user_setting_file, "utf-8");
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns a tick-aligned price near the bid/ask midpoint as a string, or "-" if no
		/// candidate is chosen or an exception occurs. Inputs that fail to parse count as 0,
		/// because a failed TryParse leaves its output at zero.
		/// </summary>
		private string CalcMidPrice(string Symbol, string Bid, string Ask, string TradingPrice)
		{
			string midPrice = "-";
			try
			{
				decimal lastPrice = default(decimal);
				decimal bid = default(decimal);
				decimal ask = default(decimal);
				decimal mid = default(decimal);
				decimal.TryParse(TradingPrice, out lastPrice);
				decimal.TryParse(Bid, out bid);
				decimal.TryParse(Ask, out ask);
				// Worked example: bid 1.00, ask 1.05 gives mid 1.025. With tick 0.05, midTicks = 20 and
				// bidTicks = 20, so the search starts at offset 0 from the bid.
				mid = (bid + ask) / 2m;
				decimal tick = default(decimal);
				string tickSizeText = TCoreAPI.Util.GetInstrumentInfo(Symbol).TickSize;
				// A TickSize that fails to parse is logged and tick stays 0; the division below
				// then throws DivideByZeroException, the catch logs it, and "-" is returned.
				if (decimal.TryParse(tickSizeText, out tick))
				{
					decimal.TryParse(tickSizeText, out tick);
				}
				else
				{
					Func.SystemLogger(LogStatus.Error, this, new string[]
					{
						"TickSize error!! symbol=" + Symbol
					});
				}
				// The casts truncate toward zero, so offset is the whole number of ticks between
				// the bid and the mid.
				int midTicks = (int)(mid / tick);
				int bidTicks = (int)(bid / tick);
				decimal lower = default(decimal);
				decimal upper = default(decimal);
				int offset = midTicks - bidTicks;
				int steps = 0;
				// Each step gets two neighbouring prices from GetPriceByTick, at offset and
				// offset+1 ticks from the bid. An exact match returns the mid itself; otherwise
				// the candidate closer to the last trade wins. Every branch that picks a price
				// breaks out, and the while condition caps the search at ten steps or until lower
				// passes the ask.
				do
				{
					steps++;
					lower = TCoreAPI.Util.GetPriceByTick(Symbol, bid, offset);
					upper = TCoreAPI.Util.GetPriceByTick(Symbol, bid, offset + 1);
					if (lower == mid)
					{
						midPrice = mid.ToString();
						break;
					}
					if (upper == mid)
					{
						midPrice = mid.ToString();
						break;
					}
					// Mid lies below both candidates: choose between bid and lower by distance to
					// the last trade, with ties going to bid.
					if (lower > mid)
					{
						decimal bidGap = Math.Abs(bid - lastPrice);
						decimal lowerGap = Math.Abs(lower - lastPrice);
						if (bidGap > lowerGap)
						{
							midPrice = lower.ToString();
							break;
						}
						if (bidGap < lowerGap)
						{
							midPrice = bid.ToString();
							break;
						}
						midPrice = bid.ToString();
						break;
					}
					else if (upper < mid)
					{
						// Mid lies above both candidates: choose between ask and upper by distance
						// to the last trade, with ties going to ask.
						decimal askGap = Math.Abs(ask - lastPrice);
						decimal upperGap = Math.Abs(upper - lastPrice);
						if (askGap > upperGap)
						{
							midPrice = upper.ToString();
							break;
						}
						if (askGap < upperGap)
						{
							midPrice = ask.ToString();
							break;
						}
						midPrice = ask.ToString();
						break;
					}
					else
					{
						// Mid lies strictly between the candidates. If they come back as 1.00 and
						// 1.05 and the last trade is 1.04, the gaps are 0.04 and 0.01, so 1.05 is
						// returned; ties go to lower.
						if (lower < mid && upper > mid)
						{
							decimal lowerGap2 = Math.Abs(lower - lastPrice);
							decimal upperGap2 = Math.Abs(upper - lastPrice);
							if (lowerGap2 > upperGap2)
							{
								midPrice = upper.ToString();
								break;
							}
							if (lowerGap2 < upperGap2)
							{
								midPrice = lower.ToString();
								break;
							}
							midPrice = lower.ToString();
							break;
						}
						else
						{
							offset++;
						}
					}
				}
				while (lower <= ask && steps < 10);
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Exception, this, new string[]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
			}
			return midPrice;
		}

		/// <summary>
		/// A double-click on a column header opens the settings window, and one on a cell opens the
		/// order box for the selected call's symbol. The walk starts at OriginalSource and climbs
		/// the visual tree, because the click usually lands on an element nested inside the cell or
		/// header.
		/// </summary>
		private void CallDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				DependencyObject dependencyObject = (DependencyObject)e.OriginalSource;
				bool headerClicked = false;
				while (dependencyObject != null && !(dependencyObject is DataGridCell) && !(dependencyObject is DataGridColumnHeader))
				{
					dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
				}
				if (dependencyObject != null && dependencyObject is DataGridColumnHeader)
				{
					this.ShowSettingWindow();
					headerClicked = true;
				}
				if (!headerClicked && dependencyObject != null)
				{
					bool useMidPrice = false;
					int selectedIndex = this.dataGrid_Call.SelectedIndex;
					double parsedPrice;
					DataGridCellInfo currentCell = this.dataGrid_Call.CurrentCell;
					string price = "";
					OptionData optionData = null;
					// A column whose header contains 价 is treated as a price column, and the
					// clicked cell's value is read. For any other column, or a blank or
					// non-numeric value, the mid price is computed instead.
					if (this.dataGrid_Call.CurrentCell.Column.Header.ToString().IndexOf("价") > -1)
					{
						DataGridBoundColumn dataGridBoundColumn = currentCell.Column as DataGridBoundColumn;
						if (dataGridBoundColumn != null)
						{
							// A detached FrameworkElement with the row as DataContext and the
							// column's own binding on Tag evaluates the cell's bound value without
							// reading the visual cell.
							FrameworkElement frameworkElement = new FrameworkElement
							{
								DataContext = currentCell.Item
							};
							BindingOperations.SetBinding(frameworkElement, FrameworkElement.TagProperty, dataGridBoundColumn.Binding);
							price = frameworkElement.Tag.ToString();
							if (!double.TryParse(price, out parsedPrice))
							{
								price = "";
							}
						}
						if (string.IsNullOrWhiteSpace(price))
						{
							useMidPrice = true;
						}
					}
					else
					{
						useMidPrice = true;
					}
					// With no selected row, optionData stays null, so reading its Symbol below
					// throws and the catch logs it.
					if (selectedIndex >= 0)
					{
						optionData = (this.dataGrid_Call.SelectedItem as OptionData);
						if (useMidPrice)
						{
							price = this.CalcMidPrice(optionData.Symbol, optionData.Bid, optionData.Ask, optionData.TradingPrice);
						}
					}
					Common.ShowOrderBox(optionData.Symbol, 0, 0, 0);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Exception, this, new string[]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
			}
		}

		/// <summary>
		/// Same flow as CallDataGrid_MouseDoubleClick but for dataGrid_Put; keep both handlers in
		/// step when changing either.
		/// </summary>
		private void PutDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				DependencyObject dependencyObject = (DependencyObject)e.OriginalSource;
				bool headerClicked = false;
				while (dependencyObject != null && !(dependencyObject is DataGridCell) && !(dependencyObject is DataGridColumnHeader))
				{
					dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
				}
				if (dependencyObject != null && dependencyObject is DataGridColumnHeader)
				{
					this.ShowSettingWindow();
					headerClicked = true;
				}
				if (!headerClicked && dependencyObject != null)
				{
					bool useMidPrice = false;
					int selectedIndex = this.dataGrid_Put.SelectedIndex;
					double parsedPrice;
					DataGridCellInfo currentCell = this.dataGrid_Put.CurrentCell;
					string price = "";
					OptionData optionData = null;
					if (this.dataGrid_Put.CurrentCell.Column.Header.ToString().IndexOf("价") > -1)
					{
						DataGridBoundColumn dataGridBoundColumn = currentCell.Column as DataGridBoundColumn;
						if (dataGridBoundColumn != null)
						{
							FrameworkElement frameworkElement = new FrameworkElement
							{
								DataContext = currentCell.Item
							};
							BindingOperations.SetBinding(frameworkElement, FrameworkElement.TagProperty, dataGridBoundColumn.Binding);
							price = frameworkElement.Tag.ToString();
							if (!double.TryParse(price, out parsedPrice))
							{
								price = "";
							}
						}
						if (string.IsNullOrWhiteSpace(price))
						{
							useMidPrice = true;
						}
					}
					else
					{
						useMidPrice = true;
					}
					if (selectedIndex >= 0)
					{
						optionData = (this.dataGrid_Put.SelectedItem as OptionData);
						if (useMidPrice)
						{
							price = this.CalcMidPrice(optionData.Symbol, optionData.Bid, optionData.Ask, optionData.TradingPrice);
						}
					}
					Common.ShowOrderBox(optionData.Symbol, 0, 0, 0);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Exception, this, new string[]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
			}
		}

		/// <summary>
		/// Deferred to ApplicationIdle so it runs after layout, when ActualWidth holds the new
		/// size. Several SizeChanged events can queue several callbacks, but width_old lets only an
		/// actual width change through.
		/// </summary>
		private void TQuote_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			base.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
			{
				try
				{
					if (this.width_old != this.scrollViewer_Call.ActualWidth)
					{
						this.width_old = this.scrollViewer_Call.ActualWidth;
						this.SetScrollBarVisibility();
					}
				}
				catch (Exception ex)
				{
					Func.SystemLogger(LogStatus.Exception, this, new string[]
					{
						ex.Message + Environment.NewLine + ex.StackTrace
					});
				}
			}));
		}

		/// <summary>
		/// Put-side counterpart of scrollViewer_Call_ScrollChanged, with the roles of the two panes
		/// swapped.
		/// </summary>
		private void scrollViewer_Put_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			try
			{
				if (this.ColumnSync == "0")
				{
					return;
				}
				// Vertical-only scrolling raises ScrollChanged with HorizontalChange 0, which is
				// ignored here.
				if (e.HorizontalChange == 0.0)
				{
					return;
				}
				if (!this.enableScrollSync)
				{
					return;
				}
				// Cleared before moving the call pane, so the call pane's resulting ScrollChanged
				// stops at the guard instead of moving this pane back.
				this.enableScrollSync = false;
				if (this.ColumnSymmetry == "1")
				{
					if (this.ColumnSync == "1")
					{
						// Mirrored sync maps offset o to ScrollableWidth minus o on the other
						// pane. For example, with a call scrollable width of 300 and a put offset
						// of 100, the call pane goes to 200. Reaching the right end snaps the
						// other pane to its left end, even when the two scrollable widths differ.
						if (this.scrollViewer_Put.ScrollableWidth == e.HorizontalOffset)
						{
							this.scrollViewer_Call.ScrollToLeftEnd();
						}
						else
						{
							this.scrollViewer_Call.ScrollToHorizontalOffset(this.scrollViewer_Call.ScrollableWidth - e.HorizontalOffset);
						}
					}
					else
					{
						this.scrollViewer_Call.ScrollToHorizontalOffset(this.scrollViewer_Call.ScrollableWidth - e.HorizontalOffset);
					}
				}
				else if (this.ColumnSync == "1")
				{
					// Parallel sync copies the offset unchanged; reaching the right end snaps the
					// other pane to its right end.
					if (this.scrollViewer_Put.ScrollableWidth == e.HorizontalOffset)
					{
						this.scrollViewer_Call.ScrollToRightEnd();
					}
					else
					{
						this.scrollViewer_Call.ScrollToHorizontalOffset(e.HorizontalOffset);
					}
				}
				else
				{
					this.scrollViewer_Call.ScrollToHorizontalOffset(e.HorizontalOffset);
				}
				// Re-enabled at ApplicationIdle, after the programmatic scroll has raised and
				// discarded its own ScrollChanged.
				base.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
				{
					try
					{
						this.enableScrollSync = true;
					}
					catch (Exception ex)
					{
						Func.SystemLogger(LogStatus.Exception, this, new string[]
						{
							ex.Message + Environment.NewLine + ex.StackTrace
						});
					}
				}));
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Exception, this, new string[]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
			}
		}

		/// <summary>
		/// The call pane drives the put pane by the same rules; because ColumnSync "0" returns
		/// early, the inner non-"1" branches apply only to other values.
		/// </summary>
		private void scrollViewer_Call_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			try
			{
				if (this.ColumnSync == "0")
				{
					return;
				}
				if (e.HorizontalChange == 0.0)
				{
					return;
				}
				if (!this.enableScrollSync)
				{
					return;
				}
				this.enableScrollSync = false;
				if (this.ColumnSymmetry == "1")
				{
					if (this.ColumnSync == "1")
					{
						if (this.scrollViewer_Call.ScrollableWidth == e.HorizontalOffset)
						{
							this.scrollViewer_Put.ScrollToLeftEnd();
						}
						else
						{
							this.scrollViewer_Put.ScrollToHorizontalOffset(this.scrollViewer_Put.ScrollableWidth - e.HorizontalOffset);
						}
					}
					else
					{
						this.scrollViewer_Put.ScrollToHorizontalOffset(this.scrollViewer_Put.ScrollableWidth - e.HorizontalOffset);
					}
				}
				else if (this.ColumnSync == "1")
				{
					if (this.scrollViewer_Call.ScrollableWidth == e.HorizontalOffset)
					{
						this.scrollViewer_Put.ScrollToRightEnd();
					}
					else
					{
						this.scrollViewer_Put.ScrollToHorizontalOffset(e.HorizontalOffset);
					}
				}
				else
				{
					this.scrollViewer_Put.ScrollToHorizontalOffset(e.HorizontalOffset);
				}
				base.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
				{
					try
					{
						this.enableScrollSync = true;
					}
					catch (Exception ex)
					{
						Func.SystemLogger(LogStatus.Exception, this, new string[]
						{
							ex.Message + Environment.NewLine + ex.StackTrace
						});
					}
				}));
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Exception, this, new string[]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
			}
		}

		/// <summary>
		/// Adjusts context menu items before the menu opens, based on the grid, Common.scenarioType
		/// and temp_option_data. It relies on fixed positions: separators at indices 4 and 6, and
		/// entries 0, 1, 4 and 5 inside the submenus tagged 7 and 8. Reordering the menu markup
		/// changes what gets hidden, and a missing index throws, which the catch logs.
		/// </summary>
		private void ChangeMenuItem(DataGrid dataGrid)
		{
			try
			{
				Separator separator = dataGrid.ContextMenu.Items[4] as Separator;
				if (separator != null)
				{
					// The separator at index 4 is hidden in scenario 1 and shown otherwise.
					if (Common.scenarioType == 1)
					{
						separator.Visibility = Visibility.Collapsed;
					}
					else
					{
						separator.Visibility = Visibility.Visible;
					}
				}
				// The price grid hides its first two items, both separators and every
				// option-specific tagged item, then returns before the call and put logic.
				if (dataGrid == this.dataGrid_Price)
				{
					MenuItem firstItem = dataGrid.ContextMenu.Items[0] as MenuItem;
					if (firstItem != null)
					{
						firstItem.Visibility = Visibility.Collapsed;
					}
					MenuItem secondItem = dataGrid.ContextMenu.Items[1] as MenuItem;
					if (secondItem != null)
					{
						secondItem.Visibility = Visibility.Collapsed;
					}
					Separator separatorAt6 = dataGrid.ContextMenu.Items[6] as Separator;
					Separator separatorAt4 = dataGrid.ContextMenu.Items[4] as Separator;
					if (separatorAt6 != null)
					{
						separatorAt6.Visibility = Visibility.Collapsed;
					}
					if (separatorAt4 != null)
					{
						separatorAt4.Visibility = Visibility.Collapsed;
					}
					foreach (object entry in ((IEnumerable)dataGrid.ContextMenu.Items))
					{
						MenuItem rowItem = entry as MenuItem;
						if (rowItem != null && rowItem.Tag != null && (rowItem.Tag.ToString() == "3" || rowItem.Tag.ToString() == "4" || rowItem.Tag.ToString() == "5" || rowItem.Tag.ToString() == "6" || rowItem.Tag.ToString() == "7" || rowItem.Tag.ToString() == "8" || rowItem.Tag.ToString() == "GreeksCalc" || rowItem.Tag.ToString() == "RFQ"))
						{
							rowItem.Visibility = Visibility.Collapsed;
						}
					}
					return;
				}
				foreach (object entry in ((IEnumerable)dataGrid.ContextMenu.Items))
				{
					MenuItem item = entry as MenuItem;
					if (item != null)
					{
						// Items tagged 7 and 8 are visible only in scenario 1; this check runs for
						// every item whether or not temp_option_data is set.
						if (Common.scenarioType == 1)
						{
							if (item.Tag != null && (item.Tag.ToString() == "7" || item.Tag.ToString() == "8"))
							{
								item.Visibility = Visibility.Visible;
							}
						}
						else if (item.Tag != null && (item.Tag.ToString() == "7" || item.Tag.ToString() == "8"))
						{
							item.Visibility = Visibility.Collapsed;
						}
						// With no option data, only the option-specific tagged items are disabled
						// and greyed; the others keep their state.
						if (this.temp_option_data == null)
						{
							if (item.Tag != null && (item.Tag.ToString() == "3" || item.Tag.ToString() == "4" || item.Tag.ToString() == "5" || item.Tag.ToString() == "6" || item.Tag.ToString() == "7" || item.Tag.ToString() == "8" || item.Tag.ToString() == "GreeksCalc" || item.Tag.ToString() == "RFQ"))
							{
								item.IsEnabled = false;
								item.Foreground = (new BrushConverter().ConvertFromString("#383838") as SolidColorBrush);
							}
						}
						else
						{
							item.IsEnabled = true;
							item.Foreground = (Func.GetResource("DataGridFG") as SolidColorBrush);
							// Call menus hide entries 1 and 5 of the tag 7 and 8 submenus, and put
							// menus hide entries 0 and 4.
							if (dataGrid == this.dataGrid_Call)
							{
								if (item.Tag.ToString() == "7" || item.Tag.ToString() == "8")
								{
									MenuItem subItem1 = item.Items[1] as MenuItem;
									MenuItem subItem5 = item.Items[5] as MenuItem;
									subItem1.Visibility = Visibility.Collapsed;
									subItem5.Visibility = Visibility.Collapsed;
								}
							}
							else if (item.Tag.ToString() == "7" || item.Tag.ToString() == "8")
							{
								MenuItem subItem0 = item.Items[0] as MenuItem;
								MenuItem subItem4 = item.Items[4] as MenuItem;
								subItem0.Visibility = Visibility.Collapsed;
								subItem4.Visibility = Visibility.Collapsed;
							}
							// Tag 6 is disabled in scenario 1. The break ends the loop there, so
							// items after tag 6 keep their previous enabled state and brush in
							// this branch.
							if (item.Tag != null && item.Tag.ToString() == "6")
							{
								if (Common.scenarioType == 1)
								{
									item.IsEnabled = false;
								}
								else
								{
									item.IsEnabled = true;
								}
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Exception, this, new string[]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
			}
		}
	}
}
