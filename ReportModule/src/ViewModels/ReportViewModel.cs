/*
 * Keeps a WPF order-report grid in step with an order service. SetService subscribes to the
 * service's query, live, reset and account events and then starts a query tagged with this
 * instance's GUID. Each incoming ExecutionReport is wrapped in a cached ReportData row and kept in
 * several keyed maps and a master list (list_all_report). The bound ObservableCollection
 * reportDatas holds only the rows that pass ReportFilter, and ShowSubReport lays out sub-order
 * rows under expanded parents. Live rows go through a queue drained by a worker onto the UI
 * thread, and a second token queue merges requests to recompute the bulk-cancel buttons. Commands
 * act on orders through the service, and the filter dialogs, Reload, Reflash and re-query messages
 * rebuild the grid from list_all_report or from a fresh query.
 */
using ReportModule.Views;
using I4Framework;
using static I4Framework.Define;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using Prism.Regions;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Common;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Notifications;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Xml.Serialization;
using TCoreAPI;
using CommonServiceLocator;
using Puzzle.Interfaces.Infrastructure;
using System.CodeDom;
using System.Windows.Documents;
using System.Text.RegularExpressions;
using System.Globalization;
using Puzzle.Predefine.Domains.Services.Quote;
using System.Diagnostics;

namespace ReportModule.ViewModels
{
	public class ReportViewModel : BindableBase, IDisposable
	{
		public bool EnableReload
		{
			get
			{
				return _EnableReload;
			}
			set
			{
				this.SetProperty(ref _EnableReload, value, "EnableReload");
			}
		}

		public bool IsSelectedAll
        {
			get
			{
				return _IsSelectedAll;
			}
			set
			{
				this.SetProperty(ref _IsSelectedAll, value, "IsSelectedAll");
			}
		}
		public string GroupServiceGUID
		{
			get
			{
				return this._groupServiceGUID;
			}
			set
			{
				this._groupServiceGUID = value;
			}
		}

		/// <summary>
		/// Setting this also derives _shortID, which is the text before the first dash. For example
		/// "ab12-cd34" gives "ab12". When there is no dash, or the dash is the first character, the
		/// whole value is used. The value must not be null, because IndexOf is called on it.
		/// </summary>
		public string ServiceGUID
		{
			get
			{
				return this._serviceGUID;
			}
			set
			{
				this._serviceGUID = value;
				int dashIndex = this._serviceGUID.IndexOf('-');
				if (dashIndex > 0)
				{
					this._shortID = this._serviceGUID.Substring(0, dashIndex);
					return;
				}
				this._shortID = this._serviceGUID;
			}
		}

		/// <summary>
		/// Tick amount that AllChase passes to ReplaceOrder for each limit row. It starts at 1.
		/// </summary>
		public int ChaseTick
		{
			get
			{
				return _ChaseTick;
			}
			set
			{
				this.SetProperty(ref _ChaseTick, value, "ChaseTick");
			}
		}


		public bool IsReloading
        {
			get
			{
				return _IsReloading;
			}
			set
			{
				this.SetProperty(ref this._IsReloading, value, "IsReloading");
			}
		}


		public ExecutionReport SelectedItem
        {
			get
			{
				return _selectedItem;
			}
			set
			{
				this.SetProperty(ref _selectedItem, value, "SelectedItem");
			}
		}

		private ObservableCollection<string> _VisibleOrderIDs = new ObservableCollection<string>();
		/// <summary>
		/// Order IDs whose fill details are shown. EyeBlink toggles single IDs, ShowOrHideEyes adds
		/// or clears them all, and ReportFilter adds the OrderID of every passing row with CumQty
		/// &gt; 0.
		/// </summary>
		public ObservableCollection<string> VisibleOrderIDs { 
			get
			{
				return _VisibleOrderIDs;
			}
			set
			{
				this.SetProperty(ref _VisibleOrderIDs, value, "VisibleOrderIDs");
				RaisePropertyChanged("VisibleOrderIDs");
			}
		}

		/// <summary>
		/// Picks which base rule ReportFilter applies. The setter refilters on every assignment,
		/// even when the value has not changed, because it does not compare the old value.
		/// </summary>
		public ReportFilterTypeEnum ReportFilterType
		{
			get
			{
				return _reportFilterType;
			}
			set
			{
				_reportFilterType = value;
				RaisePropertyChanged("ReportFilterType");
				this.FilterUpdate();
			}
		}

		/// <summary>
		/// The four Enable*Button properties call SetProperty only when the value changes.
		/// SetCancelButtonEnable and SetCancelAllButtonEnable drive them from the rows currently in
		/// the grid.
		/// </summary>
		public bool EnableCancelButton
		{
			get { return _EnableCancelButton; }
			set
			{
				if (_EnableCancelButton != value)
				{
					this.SetProperty(ref _EnableCancelButton, value, "EnableCancelButton");
					RaisePropertyChanged("EnableCancelButton");
				}
			}
		}

		public bool EnableAllCancelButton
		{
			get { return _EnableAllCancelButton; }
			set
			{
				if (_EnableAllCancelButton != value)
				{
					this.SetProperty(ref _EnableAllCancelButton, value, "EnableAllCancelButton");
					RaisePropertyChanged("EnableAllCancelButton");
				}
			}
		}

		public bool EnableBuyCancelButton
		{
			get { return _EnableBuyCancelButton; }
			set
			{
				if (_EnableBuyCancelButton != value)
				{
					this.SetProperty(ref _EnableBuyCancelButton, value, "EnableBuyCancelButton");
					RaisePropertyChanged("EnableBuyCancelButton");
				}
			}
		}

		public bool EnableSellCancelButton
		{
			get { return _EnableSellCancelButton; }
			set
			{
				if (_EnableSellCancelButton != value)
				{
					this.SetProperty(ref _EnableSellCancelButton, value, "EnableSellCancelButton");
					RaisePropertyChanged("EnableSellCancelButton");
				}
			}
		}

		/// <summary>
		/// Index into view.comboBox_showReportCount. The selected item's Tag is parsed as an int
		/// and becomes ShowReportCount. sync.Send runs the lookup synchronously on the view's
		/// synchronization context. A Tag that does not parse leaves the count unchanged, and the
		/// grid is refiltered only when the parsed count differs from the current one.
		/// </summary>
		public int ShowReportCountIndex
        {
			get
			{
				return _ShowReportCountIndex;
			}
			set
			{
				if (_ShowReportCountIndex != value)
				{
					this.SetProperty(ref _ShowReportCountIndex, value, "ShowReportCountIndex");
					RaisePropertyChanged("ShowReportCountIndex");
					view.sync.Send(_ =>
					{
						int new_count;
						if (int.TryParse((view.comboBox_showReportCount.Items[_ShowReportCountIndex] as System.Windows.Controls.ComboBoxItem).Tag.ToString(), out new_count))
						{
							if (this.ShowReportCount != new_count)
							{
								this.ShowReportCount = new_count;
								FilterUpdate();
							}
						}
					}
					, null);
				}
			}
		}

		/// <summary>
		/// Row cap for the grid. DoFilterUpdate stops adding once the count reaches it, and
		/// DequeueReport trims the bottom row past it. A value of 0 or less means no cap, because
		/// both checks test ShowReportCount &gt; 0.
		/// </summary>
		public int ShowReportCount
        {
			get
			{
				return _ShowReportCount;
			}
			set
			{
				if (_ShowReportCount != value)
				{
					this.SetProperty(ref _ShowReportCount, value, "ShowReportCount");
					RaisePropertyChanged("ShowReportCount");
				}
			}
		}

		public int AllMarketChaseType { get; set; }

		private readonly static ICommonLogs commonLogs = ReportModule.CommonLogs;

		/// <summary>
		/// Sets of ExecType codes. ReportFilter uses list_execType2 (together with CumQty &gt; 0),
		/// list_execType3 and list_execType4 for filter types Type2, Type3 and Type4.
		/// </summary>
		public static int[] list_execType1 = { 0, 1, 2, 4, 6, 11, 13, 14, 15, 16, 23 };
		public static int[] list_execType2 = { 3, 4, 5, 6, 7 };
		public static int[] list_execType3 = { 5, 8, 9, 10, 12, 18 };
		public static int[] list_execType4 = { 13, 14, 15, 16, 20 };
		public static int[] list_execType6 = { 0, 1, 2, 4, 6, 9, 23 };
		public static int[] list_execType7 = { 5, 8, 9 };
		public static int[] list_execType8 = { 10, 12, 18 };
		public static int[] list_execType9 = { 15, 20 };

		public static int[] list_canNotCancel = { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 };

		/// <summary>
		/// Maps each sub-order ReportID to the parent ExecutionReport whose SubIds listed it.
		/// Entries are written whenever a Single or GroupOrder report arrives, and Reload clears
		/// the map. HandleExecutionReport treats a report whose own ID is a key here as a sub row,
		/// not as a top-level order.
		/// </summary>
		public ConcurrentDictionary<string, ExecutionReport> ReportSubToParent = new ConcurrentDictionary<string, ExecutionReport>();
		/// <summary>
		/// Master list that DoFilterUpdate rebuilds the grid from and that FilterColumn draws
		/// dialog choices from. It can hold rows that currently fail the filter. Adds, inserts and
		/// removes in the report handlers take lockObject, and DoFilterUpdate copies the list under
		/// the same lock.
		/// </summary>
		List<ReportData> list_all_report = new List<ReportData>();
		Object lockObject = new Object();
		/// <summary>
		/// Cache of every ReportData created, keyed by ReportID. Later reports update the same
		/// object in place. Reflash and the re-query messages leave this cache alone, so a row
		/// object survives those rebuilds. Only OnAccountUpdate removes entries.
		/// </summary>
		ConcurrentDictionary<string, ReportData> dict_all_report_temp = new ConcurrentDictionary<string, ReportData>();
		/// <summary>
		/// Rows known in the current load, keyed by ReportID, including sub-order rows.
		/// ShowSubReport and HideSubReprot look up sub rows here by the IDs the service returns.
		/// </summary>
		ConcurrentDictionary<string, ReportData> dict_all_report = new ConcurrentDictionary<string, ReportData>();
		/// <summary>
		/// Rows that have passed through DequeueReport. OnAccountUpdate walks this map to drop rows
		/// whose account is no longer listed.
		/// </summary>
		ConcurrentDictionary<string, ReportData> dict_reportid_report = new ConcurrentDictionary<string, ReportData>();

		/// <summary>
		/// Collection bound to view.datagrid. Several paths replace it with a new instance and then
		/// reassign datagrid.ItemsSource, so code should read the field each time and not keep a
		/// reference to it.
		/// </summary>
		public ObservableCollection<ReportData> reportDatas = new ObservableCollection<ReportData>();

		string _serviceGUID = String.Empty;
		string _groupServiceGUID = string.Empty;
		string _shortID = string.Empty;
		public ReportView view;
		/// <summary>
		/// Transaction id passed to QueryExecutionReport. OnQueryExecutionReport drops replies
		/// carrying any other txid, so each instance that shares the service only handles its own
		/// query.
		/// </summary>
		string _viewModelGUID = System.Guid.NewGuid().ToString();

		/// <summary>
		/// Localized header texts of the filterable columns. Reflash resets the header style of
		/// every grid column whose header matches one of these.
		/// </summary>
		List<string> m_listFilterTitle = new List<string> {
			((string)Func.GetResource("ReportModule.Contract", "Contract")).ToString(),
			((string)Func.GetResource("ReportModule.Account", "Account")).ToString(),
			((string)Func.GetResource("ReportModule.Exchange", "Exchange")).ToString(),
			((string)Func.GetResource("ReportModule.Product", "Product")).ToString()};

		ExecutionReport _selectedItem;

		IOrderService _orderService;

		List<TradingAccount> _accList;

		/// <summary>
		/// Chooses how the account filter matches. When true, ReportFilter compares FilterAccount
		/// with ShowAccount, the FilterAccount setter refilters, and Reflash clears the account
		/// filter. When false, ReportFilter compares with "BrokerID-Account" and the setter does
		/// not refilter.
		/// </summary>
		public bool EnableAccountColumnFilter = false;

		private bool _EnableReload = true;
		private bool _IsSelectedAll = false;
		private int _ChaseTick = 1;
		/// <summary>
		/// The index starts at 4 while _ShowReportCount starts at 0. Because the index setter
		/// ignores an unchanged value, the grid has no cap until a different index is chosen.
		/// </summary>
		private int _ShowReportCountIndex = 4;
		private int _ShowReportCount;
		private bool _EnableCancelButton;
		private bool _EnableAllCancelButton;
		private bool _EnableBuyCancelButton;
		private bool _EnableSellCancelButton;
		bool _IsReloading = false;


        #region Command
        /// <summary>
        /// Only creates the dialog requests. The view field must be assigned before SetService
        /// runs, because the report handlers that the query triggers go through view at once.
        /// </summary>
        public ReportViewModel()
		{
			this.FilterDialogConfirm = new InteractionRequest<FilterDialogConfirmNotification>();
			this.FilterDialogConfirm2 = new InteractionRequest<FilterDialogConfirmNotification>();
		}

		/// <summary>
		/// Registers for the two framework messages handled in OnFrameworkMessageEx and caches the
		/// trading accounts used for account matching. Handlers are attached before
		/// QueryExecutionReport, so the first replies can reach this instance.
		/// </summary>
		public void SetService()
		{
			Func.RegisterMessage(this, "ReQueryOrder_OK", false);
			Func.RegisterMessage(this, "ReQueryOrder_Error", false);

			var orderServiceFactory = ServiceLocator.Current.GetInstance<IOrderServiceFactory>();
			_orderService = orderServiceFactory.FetchOrderService();
			_accList = _orderService.GetTradingAccount();
			_orderService.OnQueryExecutionReport += OnQueryExecutionReport;
			_orderService.OnExecutionReport += OnExecutionReport;
			_orderService.OnReportReset += OnReportReset;
			_orderService.OnAccountUpdate += OnAccountUpdate;

			this.QueryExecutionReport();
		}

		/// <summary>
		/// Detaches the same four handlers that SetService attached. _accList is cleared without a
		/// null check, so SetService must have run first.
		/// </summary>
		public void Dispose()
		{
			Func.UnRegisterMessage(this, "ReQueryOrder_OK");
			Func.UnRegisterMessage(this, "ReQueryOrder_Error");

			if (_orderService != null)
			{
				_orderService.OnQueryExecutionReport -= OnQueryExecutionReport;
				_orderService.OnExecutionReport -= OnExecutionReport;
				_orderService.OnReportReset -= OnReportReset;
				_orderService.OnAccountUpdate -= OnAccountUpdate;
				_orderService = null;
			}

			_accList.Clear();
		}

		public InteractionRequest<FilterDialogConfirmNotification> FilterDialogConfirm { get; private set; }
		public InteractionRequest<FilterDialogConfirmNotification> FilterDialogConfirm2 { get; private set; }

		#region EyeBlinkCommand

		RelayCommand<object> _eyeBlinkCommand;
		public ICommand EyeBlinkCommand
		{
			get
			{
				if (_eyeBlinkCommand == null)
				{
					_eyeBlinkCommand = new RelayCommand<object>(EyeBlink);
				}
				return _eyeBlinkCommand;
			}
		}

		/// <summary>
		/// Runs on the dispatcher at Background priority because it changes the bound
		/// VisibleOrderIDs. ExecutionReport and ReportData parameters toggle their OrderID in or
		/// out of the set, a FilledReport only adds its ID, and an empty OrderID does nothing.
		/// </summary>
		private void EyeBlink(object rt)
		{
			view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
			{
				if (rt is ExecutionReport)
				{
					ExecutionReport report = rt as ExecutionReport;
					if (!string.IsNullOrEmpty(report.OrderID))
					{
						if (!VisibleOrderIDs.Contains(report.OrderID))
						{
							VisibleOrderIDs.Add(report.OrderID);
						}
						else
						{
							VisibleOrderIDs.Remove(report.OrderID);
						}

						RaisePropertyChanged("VisibleOrderIDs");
					}
				}
				else if (rt is FilledReport)
				{
					FilledReport report = rt as FilledReport;
					if (!string.IsNullOrEmpty(report.OrderID))
					{
						if (!VisibleOrderIDs.Contains(report.OrderID))
						{
							VisibleOrderIDs.Add(report.OrderID);
						}
						RaisePropertyChanged("VisibleOrderIDs");
					}
				}

				else if (rt is ReportData)
				{
					ReportData report = rt as ReportData;
					if (!string.IsNullOrEmpty(report.OrderID))
					{
						if (!VisibleOrderIDs.Contains(report.OrderID))
						{
							VisibleOrderIDs.Add(report.OrderID);
						}
						else
						{
							VisibleOrderIDs.Remove(report.OrderID);
						}

						RaisePropertyChanged("VisibleOrderIDs");
					}
				}
			}));
		}

		#endregion EyeBlinkCommand

		#region CancelOrderCommand

		RelayCommand<object> _cancelOrderCommand;
		public ICommand CancelOrderCommand
		{
			get
			{
				if (_cancelOrderCommand == null)
				{
					_cancelOrderCommand = new RelayCommand<object>(CancelOrder);
				}
				return _cancelOrderCommand;
			}
		}

		/// <summary>
		/// Cancels one row by ReportID with an empty option string. Parameters that are not
		/// ReportData are ignored, and any exception from the service is caught and dropped.
		/// </summary>
		protected void CancelOrder(object param)
		{
			try
			{
				ReportData report = param as ReportData;
				if (report != null)
				{
					_orderService.CancelOrder(report.ReportID, "");
				}
			}
			catch (Exception ex)
			{
			}
		}

		#endregion CancelOrderCommand

		#region ChangeMarketOrderCommand

		RelayCommand<object> _changeMarketOrderCommand;
		public ICommand ChangeMarketOrderCommand
		{
			get
			{
				if (_changeMarketOrderCommand == null)
				{
					_changeMarketOrderCommand = new RelayCommand<object>(ChangeMarketOrder);
				}
				return _changeMarketOrderCommand;
			}
		}

		/// <summary>
		/// Sends an OrderData that carries only the row's ReportID.
		/// </summary>
		private void ChangeMarketOrder(object param)
		{
			try
			{
				ReportData report = param as ReportData;
				if (report != null)
				{

					OrderData od = new OrderData();
					od.ReportID = report.ReportID;
					_orderService.ChangeMarketOrder(od);

				}
			}
			catch (Exception ex)
			{
			}
		}

		#endregion ChangeMarketOrderCommand

		#region DeActiveOrderCommand

		RelayCommand<object> _deActiveOrderCommand;
		public ICommand DeActiveOrderCommand
		{
			get
			{
				if (_deActiveOrderCommand == null)
				{
					_deActiveOrderCommand = new RelayCommand<object>(DeActiveOrder);
				}
				return _deActiveOrderCommand;
			}
		}

		/// <summary>
		/// Differs from ActiveOrder only in the action code passed to ChangeOrderAction: 2 here, 1
		/// there.
		/// </summary>
		private void DeActiveOrder(object param)
		{
			try
			{
				ReportData report = param as ReportData;
				if (report != null)
				{

					OrderData od = new OrderData();
					od.ReportID = report.ReportID;
					_orderService.ChangeOrderAction(od, 2);

				}
			}
			catch (Exception ex)
			{
			}
		}

		#endregion DeActiveOrderCommand

		#region ActiveOrderCommand

		RelayCommand<object> _activeOrderCommand;
		public ICommand ActiveOrderCommand
		{
			get
			{
				if (_activeOrderCommand == null)
				{
					_activeOrderCommand = new RelayCommand<object>(ActiveOrder);
				}
				return _activeOrderCommand;
			}
		}
		private void ActiveOrder(object param)
		{
			try
			{
				ReportData report = param as ReportData;
				if (report != null)
				{

					OrderData od = new OrderData();
					od.ReportID = report.ReportID;
					_orderService.ChangeOrderAction(od, 1);

				}
			}
			catch (Exception ex)
			{
			}
		}

		#endregion ActiveOrderCommand

		#region FilterColumnCommand

		RelayCommand<object> _filterColumnCommand;
		public RelayCommand<object> FilterColumnCommand
		{
			get
			{
				if (_filterColumnCommand == null)
				{
					_filterColumnCommand = new RelayCommand<object>(FilterColumn);
				}
				return _filterColumnCommand;
			}
		}

		/// <summary>
		/// Expects a two-element array of the header's ToggleButton and the column key. Any other
		/// shape is ignored. For the four value columns it offers the distinct values in
		/// list_all_report with the current filter preselected. A confirmed choice replaces the
		/// filter, and the property setter refilters. The toggle state and header style then show
		/// whether a filter is active. The Time column uses the second dialog.
		/// </summary>
		private void FilterColumn(object obj)
		{
			Array at = obj as Array;
			if (at != null)
			{
				if (at.Length == 2)
				{
					object sender = at.GetValue(0);
					System.Windows.Controls.Primitives.ToggleButton tb = sender as System.Windows.Controls.Primitives.ToggleButton;
					if (tb != null)
					{
						string header = at.GetValue(1) as string;
						if (header != null)
						{
							if (header == "Contract")
							{
								// Contract choices come from ProductName, which is the field
								// ReportFilter compares FilterContact against.
								List<SimpleListItem> AllItems =
									this.list_all_report.Select(p => p.ProductName).Distinct().Select(p => new SimpleListItem(p)).ToList();

								if (this.FilterContact.Count > 0)
								{
									foreach (SimpleListItem item in AllItems)
									{
										if (this.FilterContact.Contains(item.Text))
										{
											item.IsSelected = true;
										}
									}
								}

								string title = Application.Current.TryFindResource("ReportModule.Contract") as string;
								FilterDialogConfirm.Raise(
								new FilterDialogConfirmNotification
									{
										Title = title == null ? string.Empty : title,
										AllItems = new ObservableCollection<SimpleListItem>(AllItems),
									},
									returned =>
									{
										// Confirming with nothing selected stores an empty list.
										// ReportFilter checks a filter only when it is non-empty,
										// so this turns the filter off.
										if (returned.Confirmed)
										{
											this.FilterContact =
												returned.SelectedItems.Select(p => p.Text).ToList();


											tb.IsChecked = returned.SelectedItems.Count() > 0 ? true : false;

											if (returned.SelectedItems.Count() > 0)
											{
												view.col_Contract.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
											}
											else
											{
												view.col_Contract.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle") as Style;
											}
										}
										else
										{
											// On cancel the toggle and header style are reset from
											// the filter that stays in force, so the header never
											// shows a state the filter does not have.
											tb.IsChecked = FilterContact.Count() > 0 ? true : false;
											if (FilterContact.Count() > 0)
											{
												view.col_Contract.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
											}
											else
											{
												view.col_Contract.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle") as Style;
											}
										}
									});
							}
							else if (header == "Account")
							{
								// Account choices use ShowAccount. These match ReportFilter only
								// when EnableAccountColumnFilter is true, and in the other mode it
								// compares against "BrokerID-Account".
								List<SimpleListItem> AllItems =
									this.list_all_report.Select(p => p.ShowAccount).Distinct().Select(p => new SimpleListItem(p)).ToList();

								if (this.FilterAccount.Count > 0)
								{
									foreach (SimpleListItem item in AllItems)
									{
										if (this.FilterAccount.Contains(item.Text))
										{
											item.IsSelected = true;
										}
									}
								}

								string title = Application.Current.TryFindResource("ReportModule.Account") as string;
								FilterDialogConfirm.Raise(
								new FilterDialogConfirmNotification
								{
									Title = title == null ? string.Empty : title,
									AllItems = new ObservableCollection<SimpleListItem>(AllItems),
								},
									returned =>
									{
										if (returned.Confirmed)
										{
											this.FilterAccount =
												returned.SelectedItems.Select(p => p.Text).ToList();

											tb.IsChecked = returned.SelectedItems.Count() > 0 ? true : false;

											if (returned.SelectedItems.Count() > 0)
											{
												view.col_Account.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
											}
											else
											{
												view.col_Account.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle") as Style;
											}
										}
										else
										{
											tb.IsChecked = FilterAccount.Count() > 0 ? true : false;
											if (FilterAccount.Count() > 0)
											{
												view.col_Account.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
											}
											else
											{
												view.col_Account.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle") as Style;
											}
										}
									});
							}
							else if (header == "Exchange")
							{
								List<SimpleListItem> AllItems =
									this.list_all_report.Select(p => p.Exchange).Distinct().Select(p => new SimpleListItem(p)).ToList();

								if (this.FilterExchange.Count > 0)
								{
									foreach (SimpleListItem item in AllItems)
									{
										if (this.FilterExchange.Contains(item.Text))
										{
											item.IsSelected = true;
										}
									}
								}

								string title = Application.Current.TryFindResource("ReportModule.Exchange") as string;
								FilterDialogConfirm.Raise(
								new FilterDialogConfirmNotification
								{
									Title = title == null ? string.Empty : title,
									AllItems = new ObservableCollection<SimpleListItem>(AllItems),
								},
									returned =>
									{
										if (returned.Confirmed)
										{
											// Exchange and Product filters are stored as HashSets
											// built from the selected texts. Assigning the new set
											// through the property triggers FilterUpdate.
											HashSet<string> filterExchange = new HashSet<string>();
											foreach (var acc in returned.SelectedItems.Select(p => p.Text))
											{
												filterExchange.Add(acc);
											}

											this.FilterExchange = filterExchange;
											tb.IsChecked = returned.SelectedItems.Count() > 0 ? true : false;

											if (returned.SelectedItems.Count() > 0)
											{
												view.col_Exchange.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
											}
											else
											{
												view.col_Exchange.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle") as Style;
											}
										}
										else
										{
											tb.IsChecked = FilterExchange.Count() > 0 ? true : false;
											if (FilterExchange.Count() > 0)
											{
												view.col_Exchange.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
											}
											else
											{
												view.col_Exchange.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle") as Style;
											}
										}
									});
							}
							else if (header == "Product")
							{
								List<SimpleListItem> AllItems =
									this.list_all_report.Select(p => p.Product).Distinct().Select(p => new SimpleListItem(p)).ToList();

								if (this.FilterProduct.Count > 0)
								{
									foreach (SimpleListItem item in AllItems)
									{
										if (this.FilterProduct.Contains(item.Text))
										{
											item.IsSelected = true;
										}
									}
								}

								string title = Application.Current.TryFindResource("ReportModule.Product") as string;
								FilterDialogConfirm.Raise(
								new FilterDialogConfirmNotification
								{
									Title = title == null ? string.Empty : title,
									AllItems = new ObservableCollection<SimpleListItem>(AllItems),
								},
									returned =>
									{
										if (returned.Confirmed)
										{
											HashSet<string> filterProduct = new HashSet<string>();
											foreach (var acc in returned.SelectedItems.Select(p => p.Text))
											{
												filterProduct.Add(acc);
											}

											this.FilterProduct = filterProduct;
											tb.IsChecked = returned.SelectedItems.Count() > 0 ? true : false;

											if (returned.SelectedItems.Count() > 0)
											{
												view.col_Product.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
											}
											else
											{
												view.col_Product.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle") as Style;
											}
										}
										else
										{
											tb.IsChecked = FilterProduct.Count() > 0 ? true : false;
											if (FilterProduct.Count() > 0)
											{
												view.col_Product.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
											}
											else
											{
												view.col_Product.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle") as Style;
											}
										}
									});
							}
							else if (header == "Time")
							{
								List<SimpleListItem> AllItems = new List<SimpleListItem>();

								string title = ((string)Func.GetResource("ReportModule.Time", "时间")).ToString();
								FilterDialogConfirm2.Raise(
								new FilterDialogConfirmNotification
								{
									Title = title == null ? string.Empty : title,
									AllItems = new ObservableCollection<SimpleListItem>(AllItems),
									FilterType = 1,
									StartTime = FilterStartTime,
									EndTime = FilterEndTime,
									EnableFilterTime = EnableFilterTime
								},
									returned =>
									{
										if (returned.Confirmed)
										{
											this.EnableFilterTime = returned.EnableFilterTime;
											this.FilterStartTime = returned.StartTime;
											this.FilterEndTime = returned.EndTime;
											// Both bounds are cut to whole seconds by removing
											// Ticks % TicksPerSecond, so 10:15:30.750 becomes
											// 10:15:30. This matches the second-level precision of
											// the "HH:mm:ss" row times. The time setters do not
											// refilter, so FilterUpdate is called explicitly
											// afterwards.
											this.FilterStartTime = this.FilterStartTime.AddTicks(-(this.FilterStartTime.Ticks % TimeSpan.TicksPerSecond));
											this.FilterEndTime = this.FilterEndTime.AddTicks(-(this.FilterEndTime.Ticks % TimeSpan.TicksPerSecond));

											this.FilterUpdate();
											tb.IsChecked = EnableFilterTime;
											if (EnableFilterTime)
											{
												view.col_Time.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
											}
											else
											{
												view.col_Time.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle") as Style;
											}
										}
										else
										{
											tb.IsChecked = EnableFilterTime;
											if (EnableFilterTime)
											{
												view.col_Time.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
											}
											else
											{
												view.col_Time.HeaderStyle =
													view.FindResource("FilterColumnHeaderStyle") as Style;
											}

										}
									});
							}
						}
					}
				}
			}
		}

		#endregion FilterColumnCommand

		#region FilterCommand

		ICommand _filterCommand;
		public ICommand FilterCommand
		{
			get
			{
				if (_filterCommand == null)
				{
					_filterCommand = new RelayCommand(() => { this.FilterUpdate(); });
				}
				return _filterCommand;
			}
		}

		#endregion FilterCommand

		#region SelectAllOrderCommand

		RelayCommand<object> _selectAllOrderCommand;
		public ICommand SelectAllOrderCommand
		{
			get
			{
				if (_selectAllOrderCommand == null)
				{
					_selectAllOrderCommand = new RelayCommand<object>(SelectAllOrder, CanSelectAllOrder);
				}
				return _selectAllOrderCommand;
			}
		}

		private bool CanSelectAllOrder(object obj)
		{
			return true;
		}

		/// <summary>
		/// The parameter text is parsed as a bool, and text that does not parse gives false, which
		/// deselects. The parameter must not be null. Only rows with CancelBtnEnable change, and
		/// the cancel buttons are recomputed afterwards.
		/// </summary>
		private void SelectAllOrder(object obj)
		{
			bool status;
			bool.TryParse(obj.ToString(), out status);
			foreach (var item in reportDatas)
            {
				if (item.CancelBtnEnable)
					item.IsSelected = status;
			}
			this.SetCancelButtonEnable();
		}

		private bool _bIsExpandedAll = true;
		public bool bIsExpandedAll
		{
			get
			{
				return _bIsExpandedAll;
			}
			set
			{
				if (_bIsExpandedAll != value)
				{
					_bIsExpandedAll = value;
					RaisePropertyChanged("bIsExpandedAll");
				}
			}
		}

		private bool _bIsShowAllFill = true;
		public bool bIsShowAllFill
		{
			get
			{
				return _bIsShowAllFill;
			}
			set
			{
				if (_bIsShowAllFill != value)
				{
					_bIsShowAllFill = value;
					RaisePropertyChanged("_bIsShowAllFill");
				}
			}
		}


		#endregion SelectAllOrderCommand

		#region CancelSelectedOrderCommand

		RelayCommand _cancelSelectedOrderCommand;
		public ICommand CancelSelectedOrderCommand
		{
			get
			{
				if (_cancelSelectedOrderCommand == null)
				{
					_cancelSelectedOrderCommand = new RelayCommand(
						CancelSelectedOrder);
				}
				return _cancelSelectedOrderCommand;
			}
		}

		private bool CanExecuteCancelSelectedOrder()
		{
			return true;
		}

		/// <summary>
		/// Cancels every selected row in the grid. It passes the same option string as the other
		/// bulk cancels, whereas the single-row CancelOrder passes an empty one.
		/// </summary>
		private void CancelSelectedOrder()
		{
			foreach (ReportData item in this.reportDatas.Where(p => p.IsSelected))
			{
				this._orderService.CancelOrder(item.ReportID, "FlowControl;FitOrderFreq=1");
			}
		}
		#endregion CancelSelectedOrderCommand

		#region AllCancelCommand

		RelayCommand _allCancelCommand;
		public ICommand AllCancelCommand
		{
			get
			{
				if (_allCancelCommand == null)
				{
					_allCancelCommand = new RelayCommand(AllCancel);
				}
				return _allCancelCommand;
			}
		}

		/// <summary>
		/// Acts only on rows currently in reportDatas. Rows hidden by a filter, or trimmed by
		/// ShowReportCount, are not cancelled.
		/// </summary>
		public void AllCancel()
        {
			foreach (ReportData item in this.reportDatas.Where(p => p.CancelBtnEnable))
            {
				this._orderService.CancelOrder(item.ReportID, "FlowControl;FitOrderFreq=1");
			}
		}

		#endregion AllCancelCommand

		#region AllMarketCommand

		RelayCommand _allMarketCommand;
		public ICommand AllMarketCommand
		{
			get
			{
				if (_allMarketCommand == null)
				{
					_allMarketCommand = new RelayCommand(AllMarket);
				}
				return _allMarketCommand;
			}
		}

		/// <summary>
		/// Sends a market change for each grid row that has MarketBtnEnable.
		/// </summary>
		public void AllMarket()
		{
			foreach (ReportData item in this.reportDatas.Where(p => p.MarketBtnEnable))
			{
				OrderData od = new OrderData();
				od.ReportID = item.ReportID;
				this._orderService.ChangeMarketOrder(od);
			}
		}

		#endregion AllMarketCommand

		#region AllChaseCommand

		RelayCommand _allChaseCommand;
		public ICommand AllChaseCommand
		{
			get
			{
				if (_allChaseCommand == null)
				{
					_allChaseCommand = new RelayCommand(AllChase);
				}
				return _allChaseCommand;
			}
		}

		/// <summary>
		/// Among rows with MarketBtnEnable, only limit orders are replaced. Each one is sent with
		/// request type 8 and the current ChaseTick.
		/// </summary>
		public void AllChase()
		{
			foreach (ReportData item in this.reportDatas.Where(p => p.MarketBtnEnable))
			{
				if (item.OrderType == OrderType.Limit)//限價
				{
					OrderData od = new OrderData();
					var reqType = 8;
					this._orderService.ReplaceOrder(reqType, item.ReportID, 0, item.Symbol, ChaseTick, 0, -1, 0, 0);
				}
			}
		}

		#endregion AllChaseCommand

		#region ReloadCommand

		RelayCommand _reloadCommand;
		/// <summary>
		/// One-shot timer that ends a reload after 10000 ms if no reply message arrives. The period
		/// of 0 means it fires once.
		/// </summary>
		Timer reloadTimer;
		/// <summary>
		/// Set when the ReQueryOrder_OK message arrives and cleared at the start of each Reload.
		/// </summary>
		private bool ReQueryOrder_OK;
		public ICommand ReloadCommand
		{
			get
			{
				if (_reloadCommand == null)
				{
					_reloadCommand = new RelayCommand(() => { this.Reload(); });
				}
				return _reloadCommand;
			}
		}

		/// <summary>
		/// Disables the Reload command, clears the visible fill IDs and the sub-to-parent map, and
		/// asks the service to re-query. ReQueryOrder is issued only when no timer is pending, so a
		/// second call within the 10 s window clears state again but does not send another request.
		/// </summary>
		public void Reload()
        {
			EnableReload = false;
			ReQueryOrder_OK = false;
			IsReloading = true;

			VisibleOrderIDs.Clear();
			ReportSubToParent.Clear();

			commonLogs.Debug(this, "................. Reload");

			if (reloadTimer == null)
			{
				reloadTimer = new Timer(ReloadTimeOut, null, 10000, 0);
				this._orderService.ReQueryOrder();
			}
		}

		/// <summary>
		/// Runs on a timer thread. It restores the reload flags when no ReQueryOrder reply has
		/// stopped the timer first.
		/// </summary>
		private void ReloadTimeOut(object state)
        {
			try
			{
				if (reloadTimer != null)
				{
					reloadTimer.Dispose();
					reloadTimer = null;
				}
				IsReloading = false;
				EnableReload = true;
			}
			catch (System.Exception ex)
			{
				Func.SystemLogger(LogStatus.Info, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		#endregion ReloadCommand

		#region AllBuyCancelCommand

		RelayCommand _allBuyCancelCommand;
		public ICommand AllBuyCancelCommand
		{
			get
			{
				if (_allBuyCancelCommand == null)
				{
					_allBuyCancelCommand = new RelayCommand(AllBuyCancel);
				}
				return _allBuyCancelCommand;
			}
		}

		/// <summary>
		/// Cancels cancellable grid rows whose Side is 1. AllSellCancel does the same for Side 2.
		/// </summary>
		public void AllBuyCancel()
		{
			foreach (ReportData item in this.reportDatas.Where(p=> p.CancelBtnEnable == true && p.Side == 1))
			{
				this._orderService.CancelOrder(item.ReportID, "FlowControl;FitOrderFreq=1");
			}
		}

		#endregion AllBuyCancelCommand

		#region AllSellCancelCommand

		RelayCommand _allSellCancelCommand;
		public ICommand AllSellCancelCommand
		{
			get
			{
				if (_allSellCancelCommand == null)
				{
					_allSellCancelCommand = new RelayCommand(AllSellCancel);
				}
				return _allSellCancelCommand;
			}
		}

		public void AllSellCancel()
		{
			foreach (ReportData item in this.reportDatas.Where(p => p.CancelBtnEnable == true && p.Side == 2))
			{
				this._orderService.CancelOrder(item.ReportID, "FlowControl;FitOrderFreq=1");
			}
		}

		#endregion AllSellCancelCommand

		#region ChangeOrderPriceVolumeCommand

		RelayCommand<object> _changeOrderPriceVolumeCommand;
		public ICommand ChangeOrderPriceVolumeCommand
		{
			get
			{
				if (_changeOrderPriceVolumeCommand == null)
				{
					_changeOrderPriceVolumeCommand = new RelayCommand<object>(ChangeOrderPriceVolume);
				}
				return _changeOrderPriceVolumeCommand;
			}
		}

		/// <summary>
		/// Opens a modal edit window owned by the main window and kept topmost. The call blocks
		/// until the window is closed.
		/// </summary>
		public void ChangeOrderPriceVolume(object obj)
		{
			ReportData item = obj as ReportData;
			if (item != null)
			{
				Window editOrderWindow = new EditOrderWindow(item);
				editOrderWindow.Topmost = true;
				editOrderWindow.Owner = (Window)Application.Current.MainWindow;

				editOrderWindow.ShowDialog();
			}
		}

		#endregion ChangeOrderPriceVolumeCommand

		protected void OnReportReset()
		{
			DoReportReset();
		}

		/// <summary>
		/// Set when a live report marked last arrives outside a reload. DequeueReport combines it
		/// with bAccountListChanged to re-sort the grid once.
		/// </summary>
		private bool bIsLast = false;
		/// <summary>
		/// Only the first query batch is accepted. After a reply marked last, further query replies
		/// are dropped until Reflash sets this back to true.
		/// </summary>
		private bool isFirstOnQueryExecutionReport = true;
		/// <summary>
		/// Latest report per ReportID whose ExecType is 13. It is recorded before the account
		/// check, and a later report with another ExecType removes it. OnAccountUpdate replays
		/// these entries through HandleExecutionReport once their account appears.
		/// </summary>
		private ConcurrentDictionary<string, ExecutionReport> dict_washingReport = new ConcurrentDictionary<string, ExecutionReport>();
		/// <summary>
		/// Handles replies to this instance's query. After the txid, first-batch and account
		/// checks, it runs the shared HandleExecutionReport and then does the query-only placement.
		/// A Single or GroupOrder row that passes the filter is cached, listed and shown, and its
		/// sub rows are pulled out of the top level. A SubOrder row is placed under its parent once
		/// the parent is expanded.
		/// </summary>
		protected void OnQueryExecutionReport(ExecutionReport report, string txid, bool isLast)
		{
			commonLogs.Debug(this, "[OnQueryExecutionReport] TransactTime=" + report.TransactTime);
			// This rebinding runs before the txid check, so a last reply from any query rebinds
			// the grid when it is unbound and no reload is running.
			if (isLast && IsReloading == false)
			{
				view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(() => {
					commonLogs.Debug(this, "02................. ItemsSource = viewModel.reportDatas");
					view.datagrid.ItemsSource = reportDatas;
				}));

			}
			try
			{
				if (_viewModelGUID != txid)
					return;

				if (isFirstOnQueryExecutionReport == false)
					return;

				if (isLast)
					isFirstOnQueryExecutionReport = false;

				// A report is shown only when its BrokerID and Account match an account in
				// _accList. Unmatched reports are logged and dropped after the ExecType 13
				// bookkeeping.
				bool accMatched = false;
				foreach (var acc in _accList)
				{
					if (acc.BrokerId == report.BrokerID && acc.AccountId == report.Account)
					{
						accMatched = true;
						break;
					}
				}

				if (report.ExecType == 13)
				{
					this.dict_washingReport[report.ReportID] = report;
				}
				else
				{
					ExecutionReport er;
					this.dict_washingReport.TryRemove(report.ReportID, out er);
				}

				if (!accMatched)
				{
					commonLogs.Debug(this, "[OnQueryExecutionReport] ReportID=" + report.ReportID + " no account match!!");
					return;
				}

				// With isFromQuery true, HandleExecutionReport caches and registers the row but
				// leaves list_all_report and the report worker alone. Those parts are handled
				// below.
				HandleExecutionReport(report, report.ReportID, isLast, true);

				if (report.GroupOrderType == GroupOrderType.Single || report.GroupOrderType == GroupOrderType.GroupOrder)//單筆、有分單
				{
					foreach (string item in report.SubIds)
					{
						ReportSubToParent[item] = report;
					}
					// A row that passes the filter reuses the cached object, so a row created
					// earlier by HandleExecutionReport is the same instance. On the last reply the
					// UI post also queues a button recompute.
					if (ReportFilter(report))
					{
						ReportData rd = null;
						if (!this.dict_all_report_temp.TryGetValue(report.ReportID, out rd))
						{
							rd = new ReportData(report);
							this.dict_all_report_temp[report.ReportID] = rd;
						}
						else
						{
							rd.UpdateData(report);
						}

						lock (lockObject) this.list_all_report.Add(rd);
						view.sync.Post(_ =>
						{
							if (!reportDatas.Contains(rd))
							{
								reportDatas.Add(rd);
							}

							if (isLast)
							{
								this.update_button_queue.Enqueue("1");
								StartUpdateButtonQueueWorker();
							}
						}, null);

						this.dict_all_report[rd.ReportID] = rd;
						//將它的子單從主視窗移除
						foreach (string subReportID in report.SubIds)
						{
							view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(() => {
								foreach (ReportData r in this.reportDatas.Cast<ReportData>().ToList())
								{
									if (r.ReportID == subReportID)
									{
										//刷新時，可能子單先收到回報且已顯示於畫面上，故須移除
										this.reportDatas.Remove(r);
										commonLogs.Debug(this, "[OnQueryExecutionReport] ReportID=" + report.ReportID + " remove...1 ");
										break;
									}
								}

								this.update_button_queue.Enqueue("1");
								StartUpdateButtonQueueWorker();
							}));
						}

						//如果有分單展開，要顯示子單					
						if (report.SubIds.Count > 0 && rd.bIsExpanded)
						{
							ShowSubReport(true, rd, null);
						}
					}
					else
					{
						// HandleExecutionReport has already cached the row, so a report that fails
						// the filter still joins list_all_report and can appear after a later
						// filter change.
						ReportData rd;
						if (this.dict_all_report_temp.TryGetValue(report.ReportID, out rd))
						{
							lock (lockObject) this.list_all_report.Add(rd);
						}
					}
				}
				else if (report.GroupOrderType == GroupOrderType.SubOrder)
				{
					ReportData rd = null;
					if (!this.dict_all_report_temp.TryGetValue(report.ReportID, out rd))
					{
						rd = new ReportData(report);
						this.dict_all_report_temp[report.ReportID] = rd;
					}
					else
					{
						rd.UpdateData(report);
					}

					this.dict_all_report[rd.ReportID] = rd;

					// Background priority lets the parent's own posts run first, so the parent can
					// be in dict_all_report and reportDatas when the sub row is placed.
					view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() => {
						if (ReportSubToParent.ContainsKey(report.ReportID))
						{
							if (this.dict_all_report.ContainsKey(ReportSubToParent[report.ReportID].ReportID))
                            {
								ReportData rdParent = this.dict_all_report[ReportSubToParent[report.ReportID].ReportID];
								if (this._orderService.GetSubOrderReportID(rdParent.ReportID).Contains(report.ReportID) && rdParent.bIsExpanded)
								{
									ShowSubReport(false, rdParent, rd);
								}
							}
							else
                            {
								WriteLog("[OnQueryExecutionReport] " + report.ReportID + ": cant find" + ReportSubToParent[report.ReportID].ReportID, 2);
							}
						}
					}));
				}
				// After the last reply, every expanded Single row gets its sub rows laid out again
				// now that the whole batch is known.
				if (isLast)
				{
					foreach (ReportData rd in this.reportDatas.Cast<ReportData>().ToList())
					{
						if (rd.GroupOrderType == GroupOrderType.Single && rd.bIsExpanded == true)
                        {
							ShowSubReport(true, rd, null);
						}
					}

					RaisePropertyChanged("VisibleOrderIDs");
				}

			}
			catch (Exception ex)
			{
				ReportModule.CommonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Lays out sub-order rows under parent rd, in the order returned by GetSubOrderReportID.
		/// When sub is null, all sub rows are built. When sub is given, only that row is placed.
		/// The last sub gets "└" and the others get "├". When the group type divided by 10 equals
		/// GroupOrderType.Change, a non-cancelled sub swaps places with its parent: it takes the
		/// parent's group fields and sits above it, and the parent becomes a SubOrder row.
		/// </summary>
		public void ShowSubReport(bool needDispatcher, ReportData rd, ReportData sub = null)
		{
			try
			{
				string changedId = rd.ReportID;
				// For group type "71" the first two characters of the parent ReportID are dropped
				// to get changedId. The sub row with that ID gets OriginalQty set to its OrderQty.
				if(rd.GrpOrdType == "71")
				{
					changedId = changedId.Substring(2);
				}

				// A non-numeric GrpOrdType parses to 0. The later checks use integer division, so
				// "71" gives 7, which is then compared with the Change enum value.
				int nGrpOrdType = 0;
				int.TryParse(rd.GrpOrdType, out nGrpOrdType);
				
				List<ReportData> list_add = new List<ReportData>();
				List<ReportData> list_chg = new List<ReportData>();
				
				List<string> list = this._orderService.GetSubOrderReportID(rd.ReportID);
				if (sub == null)
				{
					
					// For a swapped row, sub rows come from the group master. The master row goes
					// first, followed by the remaining siblings that pass the filter, walked from
					// the end of the list back to the start.
					if(rd.IsChanged == true)
					{
						list = this._orderService.GetSubOrderReportID(rd.GroupMaster);

						if (this.dict_all_report.ContainsKey(rd.GroupMaster))
						{
							list_add.Add(this.dict_all_report[rd.GroupMaster]);
						}
						for (int i = list.Count() - 1; i >= 0; i--)
                        {
							if (list[i] != rd.ReportID && this.dict_all_report.ContainsKey(list[i]))
							{
								var r = this.dict_all_report[list[i]];
								if(ReportFilter(r))
								{
									list_add.Add(r);
								}
							}
						}
					}
					else
                    {
						foreach (var item in list)
						{
							WriteLog("[ShowSubReport] 0:" + item);

							if (this.dict_all_report.ContainsKey(item))
							{
								var report = this.dict_all_report[item];
								if (ReportFilter(report))
								{
									int idx = list.IndexOf(item);

									if (nGrpOrdType / 10 == (int)GroupOrderType.Change && report.ExecType != (int)ExecType.Canceled)
									{
										if (idx == list.Count() - 1)
										{
											report.GroupSymbol = "└";
										}
										else
                                        {
											report.GroupSymbol = "├";
										}
										
										list_chg.Add(report);

										WriteLog("[ShowSubReport] 0-change:" + report.ReportID);
									}
									else 
									{
										if (rd.GrpOrdType == "71" && changedId == report.ReportID)
										{
											report.OriginalQty = report.OrderQty;
										}

										// The last sub is put at the front of list_add. For sub
										// IDs [a, b, c] list_add becomes [c, a, b]. Inserting each
										// one at idx + 1 then gives parent, b, a, c, so c with its
										// └ ends at the bottom.
										if (idx == list.Count() - 1)
										{
											report.GroupSymbol = "└";
											list_add.Insert(0, report);
										}
										else
										{
											report.GroupSymbol = "├";
											list_add.Add(report);
										}

										WriteLog("[ShowSubReport] 0-add:" + report.ReportID);
									}
								}
								else
                                {
									WriteLog("[ShowSubReport] 0:ReportFilter:" + item);
								}
							}
							else
							{
								WriteLog("[ShowSubReport] 0:not find dict_all_report:" + item);
							}
						}
					}

					WriteLog("[ShowSubReport] 0:idx:" + rd.ReportID + ", " + list_add.Count().ToString() + ", " + list_chg.Count().ToString());
					if (needDispatcher)
					{
						view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
							try
							{
								// The parent's index is read on the UI thread when the post runs,
								// because earlier posts may have moved rows. If the parent is not
								// in the grid, nothing is inserted.
								int idx = reportDatas.IndexOf(rd);
								if (idx >= 0)
								{
									foreach (ReportData r in list_add)
									{
										if (!reportDatas.Contains(r))
                                        {
											reportDatas.Insert(idx + 1, r);
										}
									}

									// Each change-type row is inserted at the parent's old index
									// and the parent moves down by one. Move(idx + 1, idx +
									// list_add.Count + 1) then puts the parent below the rows just
									// added. With two added rows the parent goes from idx + 1 to
									// idx + 3.
									foreach (ReportData r in list_chg)
									{
										if (!reportDatas.Contains(r))
										{
											r.GrpOrdTypeString = rd.GrpOrdTypeString;		
											r.GroupOrderType = rd.GroupOrderType;
											r.GroupMaster = rd.ReportID;
											r.IsChanged = true;

											rd.GroupOrderType = GroupOrderType.SubOrder;
											rd.GroupSymbol = r.GroupSymbol;
											rd.GroupSlaver = r.ReportID;
											r.GroupSymbol = "";
											
											reportDatas.Insert(idx, r);

											if (!rd.IsChanged)
											{
												rd.IsChanged = true;
												reportDatas.Move(idx + 1, idx + list_add.Count() + 1);
											}
										}
									}
								}

								this.update_button_queue.Enqueue("1");
								StartUpdateButtonQueueWorker();
							}
							catch (System.Exception ex)
							{
								ReportModule.CommonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
							}
						}));
					}
					else
					{
						// Runs on the caller's thread, which must be the UI thread. Only list_add
						// rows are inserted here, and list_chg rows are placed only in the
						// dispatcher path above.
						int idx = reportDatas.IndexOf(rd);
						if (idx >= 0)
						{
							foreach (ReportData r in list_add)
							{
								if (!reportDatas.Contains(r))
									reportDatas.Insert(idx + 1, r);
							}

							this.update_button_queue.Enqueue("1");
							StartUpdateButtonQueueWorker();
						}
					}
				}
				else if(ReportFilter(sub))
				{
					string order_id = sub.ReportID;
					// When the parent has already been swapped, the incoming sub is placed only if
					// it is not cancelled and not swapped itself. The loop over the service list
					// also looks for the row named by GroupSlaver, which can be swapped back. The
					// method then returns.
					if (rd.IsChanged)
					{
						if(sub.ExecType != (int)ExecType.Canceled && sub.IsChanged == false)
                        {
							foreach (var item in list)
							{
								if (order_id == item)
								{
									int idx = list.IndexOf(item);
									view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
										try
										{
											if (!reportDatas.Contains(sub))
											{
												sub.GroupSymbol = "└";
												int parent_idx = reportDatas.IndexOf(rd);

												if (nGrpOrdType / 10 == (int)GroupOrderType.Change && sub.ExecType != (int)ExecType.Canceled)
												{
													sub.GrpOrdTypeString = rd.GrpOrdTypeString;
													sub.GroupOrderType = rd.GroupOrderType;
													sub.GroupMaster = rd.ReportID;
													sub.IsChanged = true;

													rd.GroupOrderType = GroupOrderType.SubOrder;
													rd.GroupSymbol = sub.GroupSymbol;
													rd.GroupSlaver = sub.ReportID;
													sub.GroupSymbol = "";

													reportDatas.Move(parent_idx, parent_idx + idx);

													reportDatas.Insert(parent_idx, sub);
												}
												else
												{
													reportDatas.Insert(parent_idx + 1 + idx, sub);
												}

												// After either insertion, the row at parent_idx +
												// idx is given "├".
												reportDatas[parent_idx + idx].GroupSymbol = "├";

												WriteLog("[ShowSubReport] 1-chg:" + sub.ReportID + ", " + rd.ReportID + ", " + parent_idx.ToString() + ", " + idx.ToString());
											}
										}
										catch (System.Exception ex)
										{
											ReportModule.CommonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
										}
									}));
								}
								else if (rd.GroupSlaver == item && this.dict_all_report.ContainsKey(item))
								{
									// Swaps back a row that had taken the parent's place. The sub
									// gets back its SubOrder type and the parent's symbol, the
									// parent returns to Single with no symbol, and the two Move
									// calls exchange their positions.
									ReportData rd_sub = this.dict_all_report[item];
									view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
									{
										try
										{
											if (rd_sub.IsChanged == true)
											{
												int idx1 = reportDatas.IndexOf(rd);
												int idx2 = reportDatas.IndexOf(rd_sub);

												if (idx1 >= 0 && idx2 >= 0)
												{
													rd_sub.IsChanged = false;
													rd_sub.GroupOrderType = GroupOrderType.SubOrder;
													rd_sub.GroupSymbol = rd.GroupSymbol;

													rd.GroupOrderType = GroupOrderType.Single;
													rd.GroupSymbol = "";

													reportDatas.Move(idx1, idx2);
													reportDatas.Move(idx2 + 1, idx1);
												}
												WriteLog("[ShowSubReport] 1-chg2:" + rd_sub.ReportID + ", " + rd.ReportID + ", " + idx1.ToString() + ", " + idx2.ToString());
											}
										}
										catch (System.Exception ex)
										{
											ReportModule.CommonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
										}
									}));
								}


								this.update_button_queue.Enqueue("1");
								StartUpdateButtonQueueWorker();
							}
						}

						return;
					}


					// Normal placement for a sub row whose parent was not swapped. The incoming
					// row goes to parent_idx + 1 + its position in the service list. For example,
					// a parent at 5 and a sub at list index 2 puts the sub at 8. Siblings that
					// have no GroupSymbol yet get one and are moved to their own positions.
					foreach (var item in list)
					{

						if (order_id == item)
						{
							if (this.dict_all_report.ContainsKey(item))
							{
								int idx = list.IndexOf(item);
								if (idx == list.Count() - 1)
								{
									sub.GroupSymbol = "└";
								}
								else
								{
									sub.GroupSymbol = "├";
								}

								if (rd.GrpOrdType == "71" && changedId == sub.ReportID)
								{
									sub.OriginalQty = sub.OrderQty;
								}

								view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
									try
									{
										if (!reportDatas.Contains(sub))
										{
											int parent_idx = reportDatas.IndexOf(rd);

											// A non-cancelled sub of a change-type group swaps
											// with its parent. The parent moves down by idx, the
											// sub is inserted at the parent's old index, and both
											// are marked IsChanged.
											if (nGrpOrdType / 10 == (int)GroupOrderType.Change && sub.ExecType != (int)ExecType.Canceled)
											{
												sub.GrpOrdTypeString = rd.GrpOrdTypeString;
												sub.GroupOrderType = rd.GroupOrderType;
												sub.GroupMaster = rd.ReportID;
												sub.IsChanged = true;

												rd.GroupOrderType = GroupOrderType.SubOrder;
												rd.GroupSymbol = sub.GroupSymbol;
												rd.GroupSlaver = sub.ReportID;
												sub.GroupSymbol = "";

												rd.IsChanged = true;
												reportDatas.Move(parent_idx, parent_idx + idx);

												reportDatas.Insert(parent_idx, sub);
											}
											else
											{
												reportDatas.Insert(parent_idx + 1 + idx, sub);
											}
											
											WriteLog("[ShowSubReport] 1:" + sub.ReportID + ", " + rd.ReportID + ", " + parent_idx.ToString() + ", " + idx.ToString());
										}
									}
									catch (System.Exception ex)
									{
										ReportModule.CommonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
									}
								}));
							}
						}
						else
						{
							if (this.dict_all_report.ContainsKey(item))
							{
								ReportData rd_sub = this.dict_all_report[item];
								// Only siblings with no group symbol yet are touched. They are
								// removed and inserted again at parent_idx + 1 + idx so they line
								// up in service order.
								if(string.IsNullOrEmpty(rd_sub.GroupSymbol))
                                {
									int idx = list.IndexOf(item);
									if (idx == list.Count() - 1)
									{
										rd_sub.GroupSymbol = "└";
									}
									else
									{
										rd_sub.GroupSymbol = "├";
									}

									if (rd.GrpOrdType == "71" && changedId == rd_sub.ReportID)
									{
										rd_sub.OriginalQty = rd_sub.OrderQty;
									}

									view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
										try
										{
											WriteLog("[ShowSubReport] 2-2:"+rd_sub.GetHashCode().ToString());
											if (reportDatas.Contains(rd_sub))
											{
												reportDatas.Remove(rd_sub);
											}
											if (nGrpOrdType / 10 == (int)GroupOrderType.Change && rd_sub.ExecType != (int)ExecType.Canceled)
											{
												rd_sub.GroupOrderType = rd.GroupOrderType;
											}

											int parent_idx = reportDatas.IndexOf(rd);
											reportDatas.Insert(parent_idx + 1 + idx, rd_sub);
											WriteLog("[ShowSubReport] 2-1:" + rd_sub.ReportID);
										}
										catch (System.Exception ex)
										{
											ReportModule.CommonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
										}
									}));
								}
							}
						
						}

						// A button recompute is queued once per sub ID in the list. The token
						// queue merges these into one pass.
						this.update_button_queue.Enqueue("1");
						StartUpdateButtonQueueWorker();
					}
				}
			}
			catch (Exception ex)
			{
				ReportModule.CommonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Removes sub rows from the grid on the dispatcher. For a swapped row, siblings from the
		/// group master and the master row itself are removed, and rd stays in the grid. With sub
		/// given, only that row is removed.
		/// </summary>
		public void HideSubReprot(ReportData rd, ReportData sub = null)
		{
			try
			{
				if (sub == null)
				{
					List<string> list = this._orderService.GetSubOrderReportID(rd.ReportID);

					view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
					{
						try
						{
							if (rd.IsChanged == true)
							{
								list = this._orderService.GetSubOrderReportID(rd.GroupMaster);
								foreach (var item in list)
								{
									if (this.dict_all_report.ContainsKey(item) && item != rd.ReportID)
									{
										ReportData r = this.dict_all_report[item];
										reportDatas.Remove(r);
									}
								}
								if (this.dict_all_report.ContainsKey(rd.GroupMaster))
								{
									ReportData p = this.dict_all_report[rd.GroupMaster];
									reportDatas.Remove(p);
								}
							}
							else
							{
								foreach (var item in list)
								{
									if (this.dict_all_report.ContainsKey(item))
									{
										ReportData r = this.dict_all_report[item];
										reportDatas.Remove(r);
									}
								}
							}
						}
						catch (System.Exception ex)
						{
							ReportModule.CommonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
						}
					}));
				}
				else
				{
					view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
					{
						try
						{
							reportDatas.Remove(sub);
						}
						catch (System.Exception ex)
						{
							ReportModule.CommonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
						}
					}));
				}
			}
			catch (Exception ex)
			{
				ReportModule.CommonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// When bIsShowAllFill is true, the OrderID of every grid row is made visible. Otherwise
		/// all IDs are cleared.
		/// </summary>
		public void ShowOrHideEyes()
		{
			if (bIsShowAllFill)
			{
				foreach(var item in reportDatas)
                {
					if (!string.IsNullOrEmpty(item.OrderID) && !VisibleOrderIDs.Contains(item.OrderID))
					{
						VisibleOrderIDs.Add(item.OrderID);
					}
				}
				RaisePropertyChanged("VisibleOrderIDs");
			}
			else
            {
				_VisibleOrderIDs.Clear();
				RaisePropertyChanged("VisibleOrderIDs");
			}
		}
		/// <summary>
		/// Handles live reports. The account list is fetched again for every report, so a newly
		/// added account matches immediately. The ExecType 13 bookkeeping runs before the account
		/// check, as it does in the query path.
		/// </summary>
		protected void OnExecutionReport(ExecutionReport report, string reportId, bool isLast)
		{
			if (isLast && IsReloading == false)
			{
				// The first live report marked last binds the grid when nothing has bound it yet.
				if(view.datagrid.ItemsSource == null)
				{
					view.sync.Post(_ =>
					{
						commonLogs.Debug(this, "01................. ItemsSource = viewModel.reportDatas");
						view.datagrid.ItemsSource = reportDatas;
					}, null);
				}

				bIsLast = true;
			}

			_accList = _orderService.GetTradingAccount();
			bool accMatched = false;
			foreach (var acc in _accList)
			{
				if (acc.BrokerId == report.BrokerID && acc.AccountId == report.Account)
				{
					accMatched = true;
					break;
				}
			}

			if(report.ExecType == 13)
            {
				this.dict_washingReport[report.ReportID] = report;
            }
            else
            {
				ExecutionReport er;
				this.dict_washingReport.TryRemove(report.ReportID, out er);
			}

			if (!accMatched)
			{
				commonLogs.Debug(this, "[OnExecutionReport] ReportID=" + report.ReportID + " no account match!!");
				return;
			}

			HandleExecutionReport(report, reportId, isLast, false);

        }

		/// <summary>
		/// Shared by the query and live paths. A Single or GroupOrder report is handled as a sub
		/// row when its ID is a key of ReportSubToParent, and otherwise as a normal or parent row.
		/// A SubOrder report is only cached and registered here, and its display is left to the
		/// parent-expansion paths. isFromQuery keeps query rows out of list_all_report and out of
		/// the report worker, because OnQueryExecutionReport handles both for them.
		/// </summary>
		protected void HandleExecutionReport(ExecutionReport report, string reportId, bool isLast, bool isFromQuery)
		{
			try
			{
				if (report.GroupOrderType == GroupOrderType.Single || report.GroupOrderType == GroupOrderType.GroupOrder)//單筆、有分單
				{
					foreach (string item in report.SubIds)
					{
						ReportSubToParent[item] = report;
					}
					// Branch for a report whose ID a parent has listed as a sub. A new row is
					// placed under its parent only when the parent is expanded and the service
					// still lists the row. An existing row is updated, placed again, or removed
					// according to the filter.
					if (ReportSubToParent.ContainsKey(report.ReportID))
					{
						ReportData reportData = null;
						if (this.dict_all_report.ContainsKey(report.ReportID) == true)
						{
							reportData = this.dict_all_report[report.ReportID];
						}

						if (reportData == null)
						{
							if (!this.dict_all_report_temp.TryGetValue(report.ReportID, out reportData))
							{
								reportData = new ReportData(report);
								this.dict_all_report_temp[report.ReportID] = reportData;
							}
							else
							{
								reportData.UpdateData(report);
							}

							this.dict_all_report[reportData.ReportID] = reportData;

							if (ReportFilter(reportData))
							{
								if (this.ReportSubToParent.ContainsKey(report.ReportID))
								{
									//如果有分單展開，要顯示子單
									if (this.dict_all_report.ContainsKey(ReportSubToParent[report.ReportID].ReportID))
									{
										ReportData rdParent = this.dict_all_report[ReportSubToParent[report.ReportID].ReportID];
										var parentLi = this._orderService.GetSubOrderReportID(rdParent.ReportID);
										if (rdParent.bIsExpanded && parentLi.Contains(report.ReportID))
										{
											ShowSubReport(true, rdParent, reportData);
										}
									}
									else
									{
										WriteLog("[OnExecutionReport] " + report.ReportID + ":1 cant find" + ReportSubToParent[report.ReportID].ReportID, 2);
									}
								}
							}
						}
						else
						{
							reportData.UpdateData(report);

							if (ReportFilter(reportData))
							{
								// While the grid is unbound, reportDatas can be changed on this
								// thread. Once it is bound, changes are posted to the dispatcher.
								if (view.datagrid.ItemsSource == null)
								{
									if (!reportDatas.Contains(reportData))
                                    {
										if (this.ReportSubToParent.ContainsKey(report.ReportID))
										{
											//如果有分單展開，要顯示子單
											if (this.dict_all_report.ContainsKey(ReportSubToParent[report.ReportID].ReportID))
											{
												ReportData rdParent = this.dict_all_report[ReportSubToParent[report.ReportID].ReportID];
												var parentLi = this._orderService.GetSubOrderReportID(rdParent.ReportID);
												if (rdParent.bIsExpanded && parentLi.Contains(report.ReportID))
												{
													ShowSubReport(false, rdParent, reportData);
												}
											}
											else
											{
												WriteLog("[OnExecutionReport] " + report.ReportID + ":2 cant find" + ReportSubToParent[report.ReportID].ReportID, 2);
											}
										}
									}
								}
								else
								{
									view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(() => {
										if (!reportDatas.Contains(reportData))
										{
											if (this.ReportSubToParent.ContainsKey(report.ReportID))
											{
												//如果有分單展開，要顯示子單
												if (this.dict_all_report.ContainsKey(ReportSubToParent[report.ReportID].ReportID))
												{
													ReportData rdParent = this.dict_all_report[ReportSubToParent[report.ReportID].ReportID];
													var parentLi = this._orderService.GetSubOrderReportID(rdParent.ReportID);
													if (rdParent.bIsExpanded && parentLi.Contains(report.ReportID))
													{
														ShowSubReport(false, rdParent, reportData);
													}
												}
												else
												{
													WriteLog("[OnExecutionReport] " + report.ReportID + ":3 cant find" + ReportSubToParent[report.ReportID].ReportID, 2);
												}
											}
										}
									}));
								}
							}
							else
							{
								// A row that now fails the filter leaves the grid, directly when
								// the grid is unbound or through the dispatcher when it is bound.
								if (reportDatas.Contains(reportData))
								{
									if (view.datagrid.ItemsSource == null)
									{
										reportDatas.Remove(reportData);
									}
									else
                                    {
										view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
										{
											reportDatas.Remove(reportData);
										}));
									}
								}
							}

							
						}
					}
					else //一般單或母單
					{
						ReportData rd = null;
						this.dict_all_report.TryGetValue(report.ReportID, out rd);

						List<string> li = new List<string>();
						// Collects the IDs of this parent's sub rows that are currently top-level
						// grid rows and removes them from list_all_report, so they appear only
						// under their parent. The grid removal below runs only when the parent row
						// is new.
						foreach (string item in report.SubIds)	//刪除子單
                        {
							if (this.dict_all_report.ContainsKey(item))
							{
								foreach (ReportData r in this.reportDatas.ToList().Cast<ReportData>())
								{
									if (r.ReportID == item)
									{
										li.Add(item);
										lock (lockObject) this.list_all_report.Remove(this.dict_all_report[item]);

										break;
									}
								}
							}
						}

						if (rd == null)
						{
							if (!this.dict_all_report_temp.TryGetValue(report.ReportID, out rd))
							{
								rd = new ReportData(report);
								this.dict_all_report_temp[report.ReportID] = rd;
							}
							else
							{
								rd.UpdateData(report);
							}

							// Live rows go to the head of list_all_report, newest first, which
							// matches DequeueReport inserting them at the top of the grid.
							if (!isFromQuery)
                            {
								lock (lockObject) this.list_all_report.Insert(0, rd);
							}
							this.dict_all_report[rd.ReportID] = rd;

							foreach (var item in li)
							{
								view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
								{
									foreach (ReportData r in this.reportDatas.ToList().Cast<ReportData>())
                                    {
										if(r.ReportID == item)
                                        {
											WriteLog("[OnExecutionReport] 3-2-remove:" + r.ReportID);
											reportDatas.Remove(r);
											break;
										}
                                    }
								}));
							}

							if (!isFromQuery)
							{
								EnqueueReport(rd);
							}

							if (report.SubIds.Count > 0 && rd.bIsExpanded)
							{
								ShowSubReport(true, rd, null);
							}
						}
						else
						{
							// An existing row is updated in place and queued again only when it is
							// not already waiting. The worker re-checks the filter against the
							// row's current state.
							rd.UpdateData(report);

							if (!isFromQuery && !this.queue_report.Contains(rd))
                            {
								commonLogs.Debug(this, "[EnqueueReport] 2 ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType.ToString());
								EnqueueReport(rd);
							}
						}
					}
				}
				else if (report.GroupOrderType == GroupOrderType.SubOrder)
				{
					// A SubOrder row is created only the first time it is seen. Later reports for
					// it are not applied here.
					if (!dict_all_report.ContainsKey(report.ReportID))
					{
						ReportData rd = null;
						if (!this.dict_all_report_temp.TryGetValue(report.ReportID, out rd))
						{
							rd = new ReportData(report);
							this.dict_all_report_temp[report.ReportID] = rd;
						}
						else
						{
							rd.UpdateData(report);
						}

						this.dict_all_report[rd.ReportID] = rd;
					}

				}
				// On the last report the grid is bound if it is still unbound and no reload is
				// running, and a button recompute is queued.
				if (isLast)
				{
					view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(() => {
						if (view.datagrid.ItemsSource == null && IsReloading == false)
						{
							commonLogs.Debug(this, "2................. ItemsSource = viewModel.reportDatas");
							view.datagrid.ItemsSource = reportDatas;
						}
					}));
					RaisePropertyChanged("VisibleOrderIDs");
					update_button_queue.Enqueue("1");
					StartUpdateButtonQueueWorker();
				}
			}
			catch (Exception ex)
			{
				ReportModule.CommonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		protected void QueryExecutionReport()
		{
			// Replies come back through OnQueryExecutionReport tagged with _viewModelGUID.
			_orderService.QueryExecutionReport(string.Empty, SymbolType.Error, string.Empty, string.Empty, _viewModelGUID);
		}

		protected void DoReportReset()
		{
			// Wait blocks the calling thread until the UI work has run, so the grid is empty when
			// OnReportReset returns.
			view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() => {
				commonLogs.Debug(this, "2................. ItemsSource = null (DoReportReset)");
				view.datagrid.ItemsSource = null;
				VisibleOrderIDs.Clear();
				reportDatas.Clear();
				reportDatas = new ObservableCollection<ReportData>();
			})).Wait();
		}

		/// <summary>
		/// Starts at 0, so the first account update that returns any accounts sets
		/// bAccountListChanged. A change that keeps the same count does not set it.
		/// </summary>
		private int acc_count = 0;
		bool bAccountListChanged = false;
		/// <summary>
		/// Drops cached rows whose broker and account are no longer listed. It then, on the UI
		/// thread, removes those rows and their fill IDs from the grid and replays stored ExecType
		/// 13 reports whose account is now present. The replay passes isLast true, so each replayed
		/// report also ends with the last-report rebinding and a button update.
		/// </summary>
		private void OnAccountUpdate()
		{
			try
			{
				_accList = _orderService.GetTradingAccount();

				if (acc_count != _accList.Count)
					bAccountListChanged = true;
				acc_count = _accList.Count;

				foreach (string key in this.dict_reportid_report.Keys.ToList())	
                {
					ReportData rd;
					if (dict_reportid_report.TryGetValue(key, out rd))
                    {
						if (_accList.FirstOrDefault(acc => acc.BrokerId == rd.BrokerID && acc.AccountId == rd.Account) == null)
                        {
							ReportData r;
							dict_reportid_report.TryRemove(key, out r);
							dict_all_report_temp.TryRemove(key, out r);
							if (dict_all_report.TryRemove(key, out r))
                            {
								lock (lockObject) this.list_all_report.Remove(r);
							}
						}
					}
                }

				view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(() => {
					try
					{
						foreach (var r in this.reportDatas.Cast<ReportData>().ToList())
						{
							if (_accList.FirstOrDefault(acc => acc.BrokerId == r.BrokerID && acc.AccountId == r.Account) == null)
							{
								reportDatas.Remove(r);
								this._VisibleOrderIDs.Remove(r.OrderID);
							}
						}

						this.update_button_queue.Enqueue("1");
						StartUpdateButtonQueueWorker();


						foreach(var key in this.dict_washingReport.Keys.ToList())
						{
							ExecutionReport report = this.dict_washingReport[key];
							if (_accList.FirstOrDefault(acc => acc.BrokerId == report.BrokerID && acc.AccountId == report.Account) != null)
							{
								this.HandleExecutionReport(report, key, true, false);
							}
						}
					}
					catch (Exception ex)
                    {
						commonLogs.Error(this, ex);
					}
				}));
			}
			catch (Exception ex)
			{
				commonLogs.Error(this, ex);
			}
		}

		/// <summary>
		/// Runs only while the grid is bound and no reload is running. It clears the rows and every
		/// filter (the account filter only when EnableAccountColumnFilter is set), resets the
		/// header styles, binds an empty collection and queries again.
		/// isFirstOnQueryExecutionReport must be reset before the query, or its replies would be
		/// dropped.
		/// </summary>
		public void Reflash()
		{
			if (view.datagrid.ItemsSource != null && IsReloading == false)
			{
				commonLogs.Debug(this, "3................. ItemsSource = null (Reflash)");

				view.datagrid.ItemsSource = null;
				reportDatas = new ObservableCollection<ReportData>();
				list_all_report.Clear();
				dict_all_report.Clear();

				// Clear changes the filter collections in place without going through their
				// setters, so no FilterUpdate is triggered here.
				FilterContact.Clear();

				if (this.EnableAccountColumnFilter)
				{
					FilterAccount.Clear();
				}
				FilterExchange.Clear();
				FilterProduct.Clear();
				FilterCallPut.Clear();
				FilterMonth.Clear();

				EnableFilterTime = false;
				FilterStartTime = DateTime.Now;
				FilterEndTime = DateTime.Now;

				foreach (var column in view.datagrid.Columns)
				{
					if (column.Header != null)
					{
						if (m_listFilterTitle.Contains(column.Header.ToString()))
                        {
							column.HeaderStyle = view.FindResource("FilterColumnHeaderStyle") as Style;
						}
					}
				}

				commonLogs.Debug(this, "3................. ItemsSource = viewModel.reportDatas");
				view.datagrid.ItemsSource = reportDatas;
				isFirstOnQueryExecutionReport = true;
				QueryExecutionReport();
			}
        }

		public void LoadParameter(object parameter)
		{
			commonLogs.Info(string.Format("[{0}] ViewAViewModel LoadParameter, _serviceGUID[{1}] ", _shortID, _serviceGUID));
		}

		ReportFilterTypeEnum _reportFilterType;

		List<string> _filterContact = new List<string>();
		/// <summary>
		/// The column filters all work the same way: an empty collection means no constraint, and
		/// assigning a new collection through the setter refilters. Changing the current collection
		/// in place does not refilter.
		/// </summary>
		public List<string> FilterContact
		{
			get
			{
				return this._filterContact;
			}
			set
			{
				SetProperty(ref _filterContact, value, "FilterContact");

				this.FilterUpdate();
			}
		}

		List<string> _filterAccount = new List<string>();
		public List<string> FilterAccount
		{
			get
			{
				return this._filterAccount;
			}
			set
			{
				SetProperty(ref _filterAccount, value, "FilterAccount");

				if(EnableAccountColumnFilter)
					this.FilterUpdate();
			}
		}

		HashSet<string> _filterExchange = new HashSet<string>();
		public HashSet<string> FilterExchange
		{
			get
			{
				return this._filterExchange;
			}
			set
			{
				SetProperty(ref _filterExchange, value, "FilterExchange");

				this.FilterUpdate();
			}
		}

		HashSet<string> _filterProduct = new HashSet<string>();
		public HashSet<string> FilterProduct
		{
			get
			{
				return this._filterProduct;
			}
			set
			{
				SetProperty(ref _filterProduct, value, "FilterProduct");

				this.FilterUpdate();
			}
		}

		HashSet<string> _filterCallPut = new HashSet<string>();
		public HashSet<string> FilterCallPut
		{
			get
			{
				return this._filterCallPut;
			}
			set
			{
				SetProperty(ref _filterCallPut, value, "FilterCallPut");

				this.FilterUpdate();
			}
		}

		HashSet<string> _filterMonth = new HashSet<string>();
		public HashSet<string> FilterMonth
		{
			get
			{
				return this._filterMonth;
			}
			set
			{
				SetProperty(ref _filterMonth, value, "FilterMonth");

				this.FilterUpdate();
			}
		}


		public bool _enableFilterTime = false;
		/// <summary>
		/// The time-window properties do not refilter when set. FilterColumn calls FilterUpdate
		/// after changing them, and any other caller must do the same.
		/// </summary>
		public bool EnableFilterTime
		{
			get
			{
				return this._enableFilterTime;
			}
			set
			{
				SetProperty(ref _enableFilterTime, value, "EnableFilterTime");
			}
		}

		public DateTime _filterStartTime = DateTime.Now;
		public DateTime FilterStartTime
		{
			get
			{
				return this._filterStartTime;
			}
			set
			{
				SetProperty(ref _filterStartTime, value, "FilterStartTime");
			}
		}

		public DateTime _filterEndTime = DateTime.Now;
		public DateTime FilterEndTime
		{
			get
			{
				return this._filterEndTime;
			}
			set
			{
				SetProperty(ref _filterEndTime, value, "FilterEndTime");
			}
		}

		public bool _enableFilterOrderTime = false;
		public bool EnableFilterOrderTime
		{
			get
			{
				return this._enableFilterOrderTime;
			}
			set
			{
				SetProperty(ref _enableFilterOrderTime, value, "EnableFilterOrderTime");
			}
		}

		public DateTime _filterStartOrderTime = DateTime.Now;
		public DateTime FilterStartOrderTime
		{
			get
			{
				return this._filterStartOrderTime;
			}
			set
			{
				SetProperty(ref _filterStartOrderTime, value, "FilterStartOrderTime");
			}
		}

		public DateTime _filterEndOrderTime = DateTime.Now;
		public DateTime FilterEndOrderTime
		{
			get
			{
				return this._filterEndOrderTime;
			}
			set
			{
				SetProperty(ref _filterEndOrderTime, value, "FilterEndOrderTime");
			}
		}

		public bool _enableFilterFilledTime = false;
		public bool EnableFilterFilledTime
		{
			get
			{
				return this._enableFilterFilledTime;
			}
			set
			{
				SetProperty(ref _enableFilterFilledTime, value, "EnableFilterFilledTime");
			}
		}

		public DateTime _filterStartFilledTime = DateTime.Now;
		public DateTime FilterStartFilledTime
		{
			get
			{
				return this._filterStartFilledTime;
			}
			set
			{
				SetProperty(ref _filterStartFilledTime, value, "FilterStartFilledTime");
			}
		}

		public DateTime _filterEndFilledTime = DateTime.Now;
		public DateTime FilterEndFilledTime
		{
			get
			{
				return this._filterEndFilledTime;
			}
			set
			{
				SetProperty(ref _filterEndFilledTime, value, "FilterEndFilledTime");
			}
		}

		/// <summary>
		/// Moves the rebuild to a thread-pool thread so a setter or command returns at once.
		/// Overlapping calls each run a full rebuild.
		/// </summary>
		public void FilterUpdate()
		{
			try
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(DoFilterUpdate));
			}
			catch (Exception ex)
			{
				commonLogs.Error(this, ex);
			}
		}

		/// <summary>
		/// Rebuilds the grid from a snapshot of list_all_report. The first Send runs synchronously
		/// and unbinds and empties the grid before any row is posted. Rows that pass the filter are
		/// posted one by one with their sub rows, and a final post binds the grid, scrolls to the
		/// top and recomputes the buttons. Every row's bIsExpanded is set to true on the way.
		/// </summary>
		private void DoFilterUpdate(object obj)
		{
			try
			{
				view.sync.Send(_ => {
					this._VisibleOrderIDs.Clear();
					commonLogs.Debug(this, "4................. ItemsSource = null (DoFilterUpdate)");
					view.datagrid.ItemsSource = null;
					reportDatas.Clear();
					reportDatas = new ObservableCollection<ReportData>();
					
					this.update_button_queue.Enqueue("1");
					StartUpdateButtonQueueWorker();
				}, null );

				bIsExpandedAll = true;

				// The cap is checked inside the posted callback on the UI thread. The loop here
				// can post more rows before it sees the flag, and those later callbacks add
				// nothing. With ShowReportCount 100, the 100th add sets the flag.
				bool bReachShowCount = false;
				List<ReportData> snapshot;
				lock (lockObject) snapshot = list_all_report.ToList();
				foreach (var rd in snapshot)
				{
					rd.bIsExpanded = true;

					if (ReportFilter(rd))
					{
						if (!reportDatas.Contains(rd))
						{
							view.sync.Post(_ =>
							{
								if (bReachShowCount == false)
								{
									reportDatas.Add(rd);
									if (this.ShowReportCount > 0 && reportDatas.Count >= this.ShowReportCount)
									{
										bReachShowCount = true;
									}
								}
							}, null);

							if (bReachShowCount)
								break;
						}

						// Sub rows are laid out on the UI thread, posted right after their parent
						// is queued, so the parent is already in reportDatas when their insertion
						// index is looked up.
						view.sync.Post(_ => ShowSubReport(false, rd), null);
					}
				}

				view.sync.Post(_ => {
					// The grid is bound again only when at least one row passed and no reload is
					// running. Otherwise it stays unbound after the clear above.
					if (reportDatas.Count > 0 && IsReloading == false)
					{
						try
						{
							commonLogs.Debug(this, "4................. ItemsSource = viewModel.reportDatas Count=" + reportDatas.Count.ToString());
							view.datagrid.ItemsSource = reportDatas;
							if (reportDatas.Count > 0)
							{
								view.datagrid.ScrollIntoView(reportDatas[0]);
							}

							this.update_button_queue.Enqueue("1");
							StartUpdateButtonQueueWorker();
						}
						catch (Exception ex)
						{
							commonLogs.Error(this, ex);
						}
					}

					this.SetCancelButtonEnable();
					this.update_button_queue.Enqueue("1");
					StartUpdateButtonQueueWorker();
				}, null);
			}
			catch (Exception ex)
			{
				commonLogs.Error(this, ex);
			}
		}

		/// <summary>
		/// Accepts a ReportData or an ExecutionReport, and any other object gives false. The base
		/// rule comes from ReportFilterType, and an unmatched type gives false. Each non-empty
		/// column filter and each enabled time window can then reject the row. As a side effect, a
		/// passing row with CumQty &gt; 0 has its OrderID added to VisibleOrderIDs at Background
		/// priority.
		/// </summary>
		private bool ReportFilter(object o)
		{
			ReportData rd = o as ReportData;
			if (rd != null)
			{
				bool result = false;
				if (this.ReportFilterType == ReportFilterTypeEnum.Type0)
				{
					result = true;
				}
				else if (this.ReportFilterType == ReportFilterTypeEnum.Type1)
				{
					// For rows the "Type1" rule uses CancelBtnEnable, while for raw reports it
					// uses LeavesQty > 0.
					if (rd.CancelBtnEnable)
                    {
						result = true;
                    }
				}
				else if (this.ReportFilterType == ReportFilterTypeEnum.Type2)
				{
					if (list_execType2.Contains(rd.ExecType) && rd.CumQty > 0)
					{
						result = true;
					}
				}
				else if (this.ReportFilterType == ReportFilterTypeEnum.Type3)
				{
					if (list_execType3.Contains(rd.ExecType))
					{
						result = true;
					}
				}
				else if (this.ReportFilterType == ReportFilterTypeEnum.Type4)
				{
					if (list_execType4.Contains(rd.ExecType))
					{
						result = true;
					}
				}

				if (result == true && FilterContact.Count > 0)
				{
					if (!FilterContact.Contains(rd.ProductName))
						result = false;
				}

				if(EnableAccountColumnFilter)
                {
					if (result == true && FilterAccount.Count > 0)
					{
						if (!FilterAccount.Contains(rd.ShowAccount))
							result = false;
					}
				}
				else if (result == true && FilterAccount.Count > 0)
				{
					if (!FilterAccount.Contains(rd.BrokerID + "-" + rd.Account))
						result = false;
				}

				if (result == true && FilterExchange.Count > 0)
				{
					if (!FilterExchange.Contains(rd.Exchange))
						result = false;
				}

				if (result == true && FilterProduct.Count > 0)
				{
					if (!FilterProduct.Contains(rd.Product))
						result = false;
				}

				if (result == true && FilterCallPut.Count > 0)
				{
					if (!FilterCallPut.Contains(rd.CallPut))
						result = false;
				}

				if (result == true && FilterMonth.Count > 0)
				{
					if (!FilterMonth.Contains(rd.Month))
						result = false;
				}

				// A time parsed from "HH:mm:ss" gets today's date, so the window comparison also
				// uses the date part of FilterStartTime and FilterEndTime. A time that does not
				// parse passes the window check.
				DateTime tmpTime;
				if (result == true && this.EnableFilterTime == true)
				{
					if (DateTime.TryParseExact(rd.Time, "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
						System.Globalization.DateTimeStyles.None, out tmpTime))
					{
						if (tmpTime < FilterStartTime || tmpTime > FilterEndTime)
							result = false;
					}
				}

				if (result == true && EnableFilterOrderTime == true)
				{
					if (DateTime.TryParseExact(rd.OrderTime, "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
						System.Globalization.DateTimeStyles.None, out tmpTime))
					{
						if (tmpTime < FilterStartOrderTime || tmpTime > FilterEndOrderTime)
							result = false;
					}
				}

				if (result == true && EnableFilterFilledTime == true)
				{
					if (DateTime.TryParseExact(rd.FilledTime, "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
						System.Globalization.DateTimeStyles.None, out tmpTime))
					{
						if (tmpTime < FilterStartFilledTime || tmpTime > FilterEndFilledTime)
							result = false;
					}
				}

				view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() => {
					WriteLog("[ReportFilter-0] " + rd.Symbol + " " + rd.OrderID + ", " + 
						rd.CumQty.ToString() + ", " + _VisibleOrderIDs.Count.ToString());
					if (result && rd.CumQty > 0 && !_VisibleOrderIDs.Contains(rd.OrderID))
					{
						_VisibleOrderIDs.Add(rd.OrderID);
					}
				}));
				
				return result;
			}
			
			ExecutionReport r = o as ExecutionReport;
			if (r != null)
			{
				bool result = false;
				if (this.ReportFilterType == ReportFilterTypeEnum.Type0)
				{
					result = true;
				}
				else if (this.ReportFilterType == ReportFilterTypeEnum.Type1)
				{
					if (r.LeavesQty > 0)
						result = true;
				}
				else if (this.ReportFilterType == ReportFilterTypeEnum.Type2)
				{
					if (list_execType2.Contains(r.ExecType) && r.CumQty > 0)
					{
						result = true;
					}
				}
				else if (this.ReportFilterType == ReportFilterTypeEnum.Type3)
				{
					if (list_execType3.Contains(r.ExecType))
					{
						result = true;
					}
				}
				else if (this.ReportFilterType == ReportFilterTypeEnum.Type4)
				{
					if (list_execType4.Contains(r.ExecType))
					{
						result = true;
					}
				}

				if (result == true && FilterContact.Count > 0)
				{
					if (!FilterContact.Contains(r.ProductName))
						result = false;
				}

				if (EnableAccountColumnFilter)
				{
					if (result == true && FilterAccount.Count > 0)
					{
						if (!FilterAccount.Contains(r.ShowAccount))
							result = false;
					}
				}
				else if (result == true && FilterAccount.Count > 0)
				{
					if (!FilterAccount.Contains(r.BrokerID + "-" + r.Account))
						result = false;
				}

				if (result == true && FilterExchange.Count > 0)
				{
					if (!FilterExchange.Contains(r.Exchange))
						result = false;
				}

				// The product is the fourth dot-separated part of Symbol. For an option whose
				// SetPRIADJ is non-empty, its last character is dropped. For "s0.s1.s2.ABC1.s4"
				// this gives "ABC1", or "ABC" in the option case. Symbol must have at least four
				// parts.
				if (result == true && FilterProduct.Count > 0)
				{
					string strSetPRIADJ = "";
					string strProduct = r.Symbol;
					if (r.SymbolType == SymbolType.Option)
					{
						strSetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(r.Symbol).SetPRIADJ;
					}
					string[] info = r.Symbol.Split('.');
					if (strSetPRIADJ == null || strSetPRIADJ == "")
					{
						strProduct = info[3];
					}
					else
					{
						strProduct = info[3].Substring(0, info[3].Length - 1);
					}
					if (!FilterProduct.Contains(strProduct))
						result = false;
				}

				// A symbol containing ".C." counts as "C" and one containing ".P." as "P". Any
				// other symbol counts as "", so it is rejected unless the set contains "".
				if (result == true && FilterCallPut.Count > 0)
				{
					string strCP = "";
					if (r.Symbol.Contains(".C."))
						strCP = "C";
					else if (r.Symbol.Contains(".P."))
						strCP = "P";
					if (!FilterCallPut.Contains(strCP))
						result = false;
				}

				// The month is the fifth dot-separated part of Symbol, or "" when there are fewer
				// than five parts.
				if (result == true && FilterMonth.Count > 0)
				{
					string strmonth = "";
					string[] info = r.Symbol.Split('.');
					if (info.Length > 4)
					{
						strmonth = info[4];
					}
					if (!FilterMonth.Contains(strmonth))
						result = false;
				}

				DateTime tmpTime;
				if (result == true && EnableFilterTime == true)
				{
					if (DateTime.TryParseExact(r.TransactTime, "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
						System.Globalization.DateTimeStyles.None, out tmpTime))
					{
						if (tmpTime < FilterStartTime || tmpTime > FilterEndTime)
							result = false;
					}
				}

				if (result == true && EnableFilterOrderTime == true)
				{
					if (DateTime.TryParseExact(r.OrderTime, "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
						System.Globalization.DateTimeStyles.None, out tmpTime))
					{
						if (tmpTime < FilterStartOrderTime || tmpTime > FilterEndOrderTime)
							result = false;
					}
				}

				if (result == true && EnableFilterFilledTime == true)
				{
					if (DateTime.TryParseExact(r.FilledTime, "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
						System.Globalization.DateTimeStyles.None, out tmpTime))
					{
						if (tmpTime < FilterStartFilledTime || tmpTime > FilterEndFilledTime)
							result = false;
					}
				}

				view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() => {
					if (result && r.CumQty > 0 && !_VisibleOrderIDs.Contains(r.OrderID))
					{
						_VisibleOrderIDs.Add(r.OrderID);
					}
				}));
				return result;
			}
			return false;
		}

		#endregion Command
		/// <summary>
		/// Lets outside code raise PropertyChanged for any property name.
		/// </summary>
		public void Notify(string name)
		{
			this.RaisePropertyChanged(name);
		}
		#region Helper Method

		/// <summary>
		/// Recomputes the selection state on the UI thread from datagrid.Items, using only
		/// cancellable rows. With no selected rows, the cancel button and select-all are both off.
		/// With 3 cancellable rows of which 3 are selected, select-all is on, and with 2 selected
		/// it is off while the cancel button stays on.
		/// </summary>
		public void SetCancelButtonEnable()
		{
			view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
			{
				try
				{
					List<ReportData> rdLi = new List<ReportData>();
					foreach (ReportData item in view.datagrid.Items.Cast<ReportData>().ToList())
					{
						if (item.CancelBtnEnable)
						{
							rdLi.Add(item);
						}
					}

					var t = from p in rdLi where p.IsSelected == true select p;
					if (t.Count() == 0)
					{
						EnableCancelButton = false;
						IsSelectedAll = false;
						return;
					}
					if (rdLi.Count() == t.Count())
					{
						IsSelectedAll = true;
					}
					else
                    {
						IsSelectedAll = false;
					}
					EnableCancelButton = true;
				}
				catch (Exception ex)
				{
					commonLogs.Error(this, ex);
				}
			}));
		}


		/// <summary>
		/// Creates and starts one worker the first time, and resumes the same worker on later
		/// calls.
		/// </summary>
		public void StartUpdateButtonQueueWorker()
		{
			if (this.worker_updateButton == null)
			{
				this.worker_updateButton = new Worker_UpdateButtonStatus(this);
				this.worker_updateButton.Start();

			}
			else
			{
				this.worker_updateButton.Resume();
			}
		}

		/// <summary>
		/// Sleeps one second first so bursts of tokens pile up, then returns at once if none are
		/// queued. It drains every token, so ten tokens queued within that second lead to a single
		/// recompute. The buy, sell and all-cancel flags then follow the cancellable rows with Side
		/// 1, Side 2, or any side.
		/// </summary>
		public void SetCancelAllButtonEnable()
		{
			try
			{
				System.Threading.Thread.Sleep(1000);
				if(this.update_button_queue.Count == 0)
                {
					return;
                }

				string str;
				while (this.update_button_queue.TryDequeue(out str))
					;
				if(reportDatas.Count == 0)
                {
					EnableAllCancelButton = false;
					EnableBuyCancelButton = false;
					EnableSellCancelButton = false;
					return;
				}

				List<ReportData> rdLi = new List<ReportData>();
				foreach (ReportData item in reportDatas)
				{
					if (item.CancelBtnEnable)
					{
						rdLi.Add(item);
					}
				}
				if (rdLi.Count() == 0)
				{
					EnableAllCancelButton = false;
					EnableBuyCancelButton = false;
					EnableSellCancelButton = false;
					return;
				}

				var t = from p in rdLi where p.Side == 1 select p;
				if (t.Count() == 0)
				{
					EnableBuyCancelButton = false;
				}
				else
				{
					EnableBuyCancelButton = true;
				}

				t = from p in rdLi where p.Side == 2 select p;
				if (t.Count() == 0)
				{
					EnableSellCancelButton = false;
				}
				else
				{
					EnableSellCancelButton = true;
				}
				EnableAllCancelButton = true;
			}
			catch (Exception ex)
			{
				commonLogs.Error(this, ex);
			}
		}

		/// <summary>
		/// nType 1, the default, writes nothing, so calls without a type (such as the ShowSubReport
		/// traces) are silent. 0 logs info, 2 logs a warning, 3 logs an error, and other values log
		/// nothing.
		/// </summary>
		public void WriteLog(string strMsg, int nType = 1)
		{
			switch (nType)
			{
				case 0:
					commonLogs.Info(strMsg);
					break;

				case 1:
					break;

				case 2:
					commonLogs.Warn(strMsg);
					break;

				case 3:
					commonLogs.Error(this, strMsg);
					break;
			}
		}

		/// <summary>
		/// Only the number of tokens matters here. Each "1" stands for one request to recompute the
		/// bulk-cancel buttons.
		/// </summary>
		public ConcurrentQueue<string> update_button_queue = new ConcurrentQueue<string>();
		private ConcurrentQueue<ReportData> queue_report = new ConcurrentQueue<ReportData>();
		private Worker_UpdateButtonStatus worker_updateButton;
		private Worker_Report worker;


		/// <summary>
		/// Queues a live row for DequeueReport. A single worker is created on first use and resumed
		/// on later calls.
		/// </summary>
		public void EnqueueReport(ReportData rd)
        {
			queue_report.Enqueue(rd);


			if (this.worker == null)
			{
				this.worker = new Worker_Report(this);
				this.worker.Start();
			}
			else
			{
				this.worker.Resume();
			}
		}

		/// <summary>
		/// Drains queue_report in batches. Each pass takes the rows present at that moment and
		/// posts them to the UI thread in one go. There, passing rows are inserted at the top,
		/// newest first, and the bottom row is trimmed when ShowReportCount is exceeded. With a cap
		/// of 50 and 50 rows shown, a new row makes 51 and the last row is removed. Rows that now
		/// fail the filter are removed.
		/// </summary>
		public void DequeueReport()
		{
			try
			{
				while (queue_report.Count > 0)
				{
					// During a reload it waits 200 ms before each batch, and otherwise it waits
					// 200 ms after each batch, which spaces out UI updates.
					if (IsReloading)
						Thread.Sleep(200);

					int Count = queue_report.Count;
					List<ReportData> li = new List<ReportData>();
					
					for (int i = 0; i < Count; i++)
                    {
						ReportData item;
						if (this.queue_report.TryDequeue(out item))
						{
							li.Add(item);
						}
					}

					view.sync.Post(_ =>
					{
						foreach (var rd in li)
						{
							if (!this.dict_reportid_report.ContainsKey(rd.ReportID))
							{
								this.dict_reportid_report[rd.ReportID] = rd;
							}

							if (ReportFilter(rd))
							{
								if (!reportDatas.Contains(rd))
								{
									reportDatas.Insert(0, rd);
								}

								if (this.ShowReportCount > 0 && reportDatas.Count > this.ShowReportCount)
								{
									reportDatas.Remove(reportDatas.Last());
								}
							}
							else
							{
								if (reportDatas.Contains(rd))
								{
									reportDatas.Remove(rd);
								}
							}
						}
					}, null);

					if (IsReloading == false)
						Thread.Sleep(200);
				
					if(queue_report.Count == 0)
                    {
						update_button_queue.Enqueue("1");
						StartUpdateButtonQueueWorker();
					}
				}

				// After an account change, once a live last report has also been seen, the grid is
				// replaced by a copy sorted descending by the text Date + "-" + Time, compared as
				// strings. Both flags are then cleared so this happens once.
				if (bAccountListChanged && bIsLast)
				{
					view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(() => {
						bAccountListChanged = false;
						bIsLast = false;
						reportDatas = new ObservableCollection<ReportData>(reportDatas.OrderByDescending(x => x.Date + "-" + x.Time));
						view.datagrid.ItemsSource = reportDatas;
					}));
				}

			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Handles the two messages registered in SetService, and Group must not be null. Both
		/// clear the load maps and the grid, stop the reload timer and restore the reload flags. On
		/// OK the UI reset runs synchronously and binds an empty collection. On error it runs
		/// asynchronously, also clears VisibleOrderIDs, and leaves the grid unbound.
		/// </summary>
		public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, Object Group)
        {
			if (Group.ToString() == "ReQueryOrder_OK")
			{
				ReQueryOrder_OK = true;
				this.list_all_report.Clear();
				this.dict_all_report.Clear();
				this.dict_reportid_report.Clear();

				view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() => {
					commonLogs.Debug(this, "5................. ItemsSource = null (收到 ReQueryOrder_OK)");
					view.datagrid.ItemsSource = null;
					reportDatas.Clear();
					reportDatas = new ObservableCollection<ReportData>();
					view.datagrid.ItemsSource = reportDatas;
				})).Wait();

				if (this.reloadTimer != null)
				{
					this.reloadTimer.Dispose();
					this.reloadTimer = null;
				}
				this.IsReloading = false;
				this.EnableReload = true;
			}
			else if (Group.ToString() == "ReQueryOrder_Error")
			{
				this.list_all_report.Clear();
				this.dict_all_report.Clear();
				this.dict_reportid_report.Clear();

				view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() => {
					commonLogs.Debug(this, "6................. ItemsSource = null (收到 ReQueryOrder_Error)");
					view.datagrid.ItemsSource = null;
					VisibleOrderIDs.Clear();
					reportDatas.Clear();
					reportDatas = new ObservableCollection<ReportData>();
				}));

				if (this.reloadTimer != null)
				{
					this.reloadTimer.Dispose();
					this.reloadTimer = null;
				}
				this.IsReloading = false;
				this.EnableReload = true;
			}
		}

		#endregion Helper Method
	}
}
