/*
 * Runs the trade-account connection window, which shows the same ConnectionData objects in two
 * sorted grids split by status. Rows with Status 1 or 2 sit in connDatas_login, rows with Status 0
 * sit in connDatas, and UpdateDataStatus moves rows between them as statuses change. Button and
 * checkbox handlers drive TradeAccountAPI: DoLogInOut logs a Status 2 row out, or builds one
 * composite password string and logs a Status 0 row in. DisconnectAndConnect logs a row out and
 * queues it so that UpdateDataStatus logs it back in. Custom account names travel through the
 * quote service's UserDefineAccountName config, cached in m_jarray, and closing only hides the
 * window, so self and the static collections persist.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using TCMemberLoginAPILib;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using TCTradeAccountAPILib;

namespace APPManager.SystemManager
{
	public partial class ConnectionWindow : Window
	{
		#region Property
		/// <summary>
		/// Last constructed instance. Static RefreshView and the instance UpdateDataStatus reach
		/// the grids through it, so a window must have been constructed before either runs.
		/// </summary>
		public static ConnectionWindow self = null;
		/// <summary>
		/// Rows whose Status is 1 or 2, shown in dataGrid_login. UpdateDataStatus moves a row here
		/// as soon as its Status leaves 0.
		/// </summary>
		public static ObservableCollection<ConnectionData> connDatas_login = new ObservableCollection<ConnectionData>();
		/// <summary>
		/// Rows whose Status is 0, shown in dataGrid. UpdateDataStatus always removes a row from
		/// one collection before adding it to the other, so a moved row is never listed in both.
		/// </summary>
		public static ObservableCollection<ConnectionData> connDatas = new ObservableCollection<ConnectionData>();
		public static Dictionary<string, string> dict_acc_certPath = new Dictionary<string, string>();
		/// <summary>
		/// Sorted views over the static collections. Every constructor call recreates them, but
		/// they always wrap the same two collection instances.
		/// </summary>
		public static ListCollectionView view = null;
		public static ListCollectionView view_login = null;
		/// <summary>
		/// Maps BrokerID to the InventorID passed to DeleteAccount. A later delete for the same
		/// broker overwrites the earlier account.
		/// </summary>
		public static Dictionary<string, string> dict_delete_broker_account = new Dictionary<string, string>();
		/// <summary>
		/// Cached UserDefineAccountName array whose elements hold Broker, Account and Name strings.
		/// UploadAccountName edits it and resends the whole array, so it should already hold the
		/// service's copy from a reply.
		/// </summary>
		JArray m_jarray = null;
		/// <summary>
		/// Captured from MainContent.QuoteAPI when the window is constructed.
		/// </summary>
		private readonly TCQuoteAPIEx QuoteAPI = MainContent.QuoteAPI;
		/// <summary>
		/// True until the first UserDefineAccountName reply is handled. That first reply only fills
		/// m_jarray and touches no account.
		/// </summary>
		private bool bFirstQuery = true;
		/// <summary>
		/// Set by QueryAccountName so that the next reply gets processed. A reply arriving while
		/// both this flag and bFirstQuery are false is ignored.
		/// </summary>
		private bool bQuery = false;
		/// <summary>
		/// Broker group and account the pending query concerns. When both are empty, a reply only
		/// refreshes the cache and publishes nothing.
		/// </summary>
		private string m_broker = "";
		private string m_account = "";
		/// <summary>
		/// Rows logged out by DisconnectAndConnect that are waiting to be logged in again once
		/// UpdateDataStatus sees their Status drop to 0.
		/// </summary>
		private List<ConnectionData> list_disconnectAndConnect = new List<ConnectionData>();
		#endregion
		#region Method
		/// <summary>
		/// Builds both views with the same four-key sort: Status descending, then broker name,
		/// inventor name and inventor ID. Active rows therefore head each grid. Columns 4 and 5 are
		/// collapsed by several independent conditions below; each condition only hides, so a
		/// column hidden by any one of them stays hidden.
		/// </summary>
		public ConnectionWindow()
		{
			InitializeComponent();
			Common.SetRenderModeSoftwareOnly(this);

			self = this;

			view_login = new ListCollectionView(connDatas_login);
			view_login.SortDescriptions.Add(new SortDescription("Status", ListSortDirection.Descending));
			view_login.SortDescriptions.Add(new SortDescription("BrokerName", ListSortDirection.Ascending));
			view_login.SortDescriptions.Add(new SortDescription("InventorName", ListSortDirection.Ascending));
			view_login.SortDescriptions.Add(new SortDescription("InventorID", ListSortDirection.Ascending));
			this.dataGrid_login.ItemsSource = view_login;

			view = new ListCollectionView(connDatas);
			view.SortDescriptions.Add(new SortDescription("Status", ListSortDirection.Descending));
			view.SortDescriptions.Add(new SortDescription("BrokerName", ListSortDirection.Ascending));
			view.SortDescriptions.Add(new SortDescription("InventorName", ListSortDirection.Ascending));
			view.SortDescriptions.Add(new SortDescription("InventorID", ListSortDirection.Ascending));
			this.dataGrid.ItemsSource = view;

			this.Closing += new System.ComponentModel.CancelEventHandler(ConnectionWindow_Closing);
			this.Loaded += new RoutedEventHandler(ConnectionWindow_Loaded);
			this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ConnectionWindow_IsVisibleChanged);
			// The icon is copied only when the main window has already loaded.
			if (Prop.MainWindow.IsLoaded) this.Icon = Prop.MainWindow.Icon;

			if (MainContent.AppExtendedResources == "Dark")
			{
				this.Style = Func.GetResource("BlackWindow", null) as Style;
			}
			// The dark style replaces the template, so OnApplyTemplate is called here to hook the
			// close button and title bar of whichever template is now in place.
			this.OnApplyTemplate();


			this.KeyDown += new KeyEventHandler(ConnectionWindow_KeyDown);

			if (MainContent.TCSystemName.StartsWith("DCN"))
			{
				// Zero width and Collapsed are both set so that the column takes no space in
				// either grid.
				dataGrid.Columns[5].Width = new DataGridLength(0);
				dataGrid_login.Columns[5].Width = new DataGridLength(0);
				dataGrid.Columns[5].Visibility = System.Windows.Visibility.Collapsed;
				dataGrid_login.Columns[5].Visibility = System.Windows.Visibility.Collapsed;
			}

			// Covers this edition whether it is detected by system name or by version type; both
			// columns 4 and 5 are hidden here.
			if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
			{
				dataGrid.Columns[4].Width = new DataGridLength(0);
				dataGrid_login.Columns[4].Width = new DataGridLength(0);
				dataGrid.Columns[4].Visibility = System.Windows.Visibility.Collapsed;
				dataGrid_login.Columns[4].Visibility = System.Windows.Visibility.Collapsed;

				dataGrid.Columns[5].Width = new DataGridLength(0);
				dataGrid_login.Columns[5].Width = new DataGridLength(0);
				dataGrid.Columns[5].Visibility = System.Windows.Visibility.Collapsed;
				dataGrid_login.Columns[5].Visibility = System.Windows.Visibility.Collapsed;

				// Only this branch shows text_msg; nothing else in the window changes its
				// visibility.
				text_msg.Visibility = System.Windows.Visibility.Visible;
			}

			if (Common.IsTW)
			{
				dataGrid.Columns[5].Width = new DataGridLength(0);
				dataGrid_login.Columns[5].Width = new DataGridLength(0);
				dataGrid.Columns[5].Visibility = System.Windows.Visibility.Collapsed;
				dataGrid_login.Columns[5].Visibility = System.Windows.Visibility.Collapsed;
			}

            // Either the service password or the dynamic password setting being "1" hides column
            // 4.
            if (Common.EnableCommunicationPassword == "1" ||
                Common.EnableDynamicPassword == "1")
            {
                dataGrid.Columns[4].Width = new DataGridLength(0);
                dataGrid_login.Columns[4].Width = new DataGridLength(0);
                dataGrid.Columns[4].Visibility = System.Windows.Visibility.Collapsed;
                dataGrid_login.Columns[4].Visibility = System.Windows.Visibility.Collapsed;
            }

			// Applies the margin that matches the current, possibly empty, connDatas_login.
			UpdateDataGridHeight();

			// Both settings default to "1"; turning off either one hides column 4.
			string TradeAccountShowAutoLogin = Func.GetAppGlobalPermanentData("TradeAccountShowAutoLogin", "1");
			string TradeAccountShowRememberPwd = Func.GetAppGlobalPermanentData("TradeAccountShowRememberPwd", "1");
			if (TradeAccountShowAutoLogin != "1" || TradeAccountShowRememberPwd != "1")
			{
				dataGrid.Columns[4].Width = new DataGridLength(0);
				dataGrid_login.Columns[4].Width = new DataGridLength(0);
				dataGrid.Columns[4].Visibility = System.Windows.Visibility.Collapsed;
				dataGrid_login.Columns[4].Visibility = System.Windows.Visibility.Collapsed;
			}
        }

        /// <summary>
        /// Handles the reply on a new thread, so the caller returns immediately. The outer catch
        /// swallows every exception, and a throw before the flag reset leaves bQuery and
        /// bFirstQuery unchanged.
        /// </summary>
        private void QuoteAPI_OnUserConfigUpdate(string strQueryName, string strData)
        {
            Func.SystemLogger(Define.LogStatus.debug, this, $"[QuoteAPI_OnUserConfigUpdate] strQueryName={strQueryName} strData={strData}");
            new Thread(() =>
            {
                try
                {
                    if (strQueryName == "UserDefineAccountName")
                    {
                        if (bQuery || bFirstQuery)
                        {
                            // Reply layout is a status field, '|', then the JSON array, with
                            // doubled separators collapsed first. For example "1||[...]" becomes
                            // "1|[...]"; d[0] must be "1" and d[1] is parsed. Any other status, or
                            // a payload that is not an array, leaves m_jarray as it was.
                            strData = strData.Replace("||", "|");
                            var d = strData.Split('|');
                            if (d.Length > 1 && d[0] == "1")
                            {
                                if (JsonConvert.DeserializeObject(d[1]) is JArray tmpArray)
                                {
                                    // Every successful reply replaces the cache, including the
                                    // first one.
                                    m_jarray = tmpArray;

                                    // After the first reply, the handler looks for the entry of
                                    // the account named in QueryAccountName.
                                    if (!bFirstQuery)
                                    {
                                        bool bFoundAccount = false;
                                        foreach (JObject jobject in m_jarray)
                                        {
                                            string brokergroup = "";
                                            string accountid = "";
                                            string accountname = "";

                                            if (jobject["Broker"] != null)
                                            {
                                                brokergroup = jobject["Broker"].ToString();
                                            }
                                            if (jobject["Account"] != null)
                                            {
                                                accountid = jobject["Account"].ToString();
                                            }
                                            if (jobject["Name"] != null)
                                            {
                                                accountname = jobject["Name"].ToString();
                                            }

                                            // An entry counts only when broker, account and name
                                            // are all non-empty. An entry with an empty Name
                                            // therefore falls through to the not-found branch,
                                            // which clears the stored name.
                                            if (!string.IsNullOrEmpty(brokergroup) && !string.IsNullOrEmpty(accountid) && !string.IsNullOrEmpty(accountname) &&
                                                m_broker == brokergroup && m_account == accountid)
                                            {
                                                bFoundAccount = true;
                                                // The name is stored under key "broker-account" in
                                                // the user setting file, while
                                                // TradeAccount.dict_conn is keyed "broker,account".
                                                // For broker G and account 123 the keys are "G-123"
                                                // and "G,123".
                                                TCoreAPI.Util.WriteString("UserDefineAccountName", brokergroup + "-" + accountid, accountname, MainContent.user_setting_file);


                                                ConnectionData data;
                                                if (TradeAccount.dict_conn.TryGetValue(brokergroup + "," + accountid, out data))
                                                {
                                                    data.UpdateInventorName();

                                                    Func.SendMessage(this, Define.MessageType.Message, $"{brokergroup}-{accountid}", "UpdateAccountName");
                                                    // The topic parameter is "broker:account", for
                                                    // example "G:123", with the new name as value.
                                                    MainContent.TradeAccountAPI.TopicPublish("TRADE.ACCOUNTNAME", 1, brokergroup + ":" + accountid, accountname);
                                                    Logger.Debug(this, $"[QuoteAPI_OnUserConfigUpdate] TopicPublish TRADE.ACCOUNTNAME strParam={brokergroup}:{accountid} pvParam={accountname}");


                                                    // After a 2-second sleep on yet another thread,
                                                    // calls TradeAccount's group-account update, passing
                                                    // its m_count.
                                                    new Thread(() =>
                                                    {
                                                        Thread.Sleep(2000);
                                                        TradeAccount.self.TradeAccountAPI_OnGroupAccountUpdate(TradeAccount.self.m_count);
                                                    }).Start();
                                                }

                                                break;
                                            }
                                        }
                                        // Runs only when a target was set and no named entry
                                        // matched. The stored name is blanked and an empty name is
                                        // published, but only for accounts present in dict_conn.
                                        if (!bFoundAccount && !string.IsNullOrEmpty(m_broker) && !string.IsNullOrEmpty(m_account))
                                        {
                                            TCoreAPI.Util.WriteString("UserDefineAccountName", m_broker + "-" + m_account, "", MainContent.user_setting_file);

                                            ConnectionData data;
                                            if (TradeAccount.dict_conn.TryGetValue(m_broker + "," + m_account, out data))
                                            {
                                                MainContent.TradeAccountAPI.TopicPublish("TRADE.ACCOUNTNAME", 1, m_broker + ":" + m_account, "");

                                                new Thread(() =>
                                                {
                                                    Thread.Sleep(2000);
                                                    TradeAccount.self.TradeAccountAPI_OnGroupAccountUpdate(TradeAccount.self.m_count);
                                                }).Start();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Both flags reset after every UserDefineAccountName reply, whether or not
                        // it was processed, so one query is answered by exactly one reply.
                        bFirstQuery = false;
                        bQuery = false;
                    }
                }
                catch { }
            }).Start();
        }

        /// <summary>
        /// Starts an asynchronous read of the UserDefineAccountName config; nothing happens until
        /// RiskSetting.queryUserConfig_ready is true. The target is stored before the request goes
        /// out so the reply handler can compare against it. Calling with no arguments only
        /// refreshes m_jarray.
        /// </summary>
        public void QueryAccountName(string broker = "", string account = "")
		{
			try
			{
                if (RiskSetting.queryUserConfig_ready)
                {
					m_broker = broker;
					m_account = account;
					bQuery = true;
					// Query type 1 is used here and again in SetUserConfig in UploadAccountName.
					QuoteAPI.QueryUserConfig("UserDefineAccountName", 1);
					Func.SystemLogger(Define.LogStatus.debug, this, "[QueryAccountName] QueryUserConfig UserDefineAccountName 1");
				}
			}
			catch (Exception ex)
			{
				Logger.Exception(this, ex);
			}
		}

		/// <summary>
		/// Applies one change to the cached array, then uploads the whole array. An empty
		/// accountName removes every entry for the broker/account pair. Otherwise the first
		/// matching entry receives the new Name, or a new entry is appended when none matches. If
		/// no reply has filled m_jarray yet, a new array is started and the upload holds only this
		/// change.
		/// </summary>
		public void UploadAccountName(string brokerGroup, string accountID, string accountName)
		{
			try
			{
				if (m_jarray == null)
				{
					m_jarray = new JArray();
				}

				if (string.IsNullOrEmpty(accountName))
				{
					List<JObject> removejobjects = new List<JObject>();
					// Matches are gathered first and removed in a second loop, because a JArray
					// cannot be modified while it is being enumerated.
					foreach (JObject jobject in m_jarray)
					{
						string brokergroup = "";
						string accountid = "";

						if (jobject["Broker"] != null)
						{
							brokergroup = jobject["Broker"].ToString();
						}
						if (jobject["Account"] != null)
						{
							accountid = jobject["Account"].ToString();
						}

						if (brokergroup == brokerGroup && accountid == accountID)
						{
							removejobjects.Add(jobject);
						}
					}
					foreach (JObject jobject in removejobjects)
					{
						m_jarray.Remove(jobject);
					}

				}
				else
				{
					bool bFoundAccount = false;
					foreach (JObject jobject in m_jarray)
					{
						string brokergroup = "";
						string accountid = "";

						if (jobject["Broker"] != null)
						{
							brokergroup = jobject["Broker"].ToString();
						}
						if (jobject["Account"] != null)
						{
							accountid = jobject["Account"].ToString();
						}

						if (brokergroup == brokerGroup && accountid == accountID)
						{
							bFoundAccount = true;
							jobject["Name"] = accountName;
							break;
						}
					}
					if (!bFoundAccount)
					{
						JObject jobjectAdd = new JObject();

						jobjectAdd["Broker"] = brokerGroup;
						jobjectAdd["Account"] = accountID;
						jobjectAdd["Name"] = accountName;

						m_jarray.Add(jobjectAdd);
					}
				}
				
				// Serialized without indentation, for example
				// [{"Broker":"G","Account":"123","Name":"Main"}].
				string str = m_jarray.ToString(Formatting.None);
				QuoteAPI.SetUserConfig("UserDefineAccountName", 1, str);
				Func.SystemLogger(Define.LogStatus.debug, this, "[UploadAccountName] SetUserConfig UserDefineAccountName 1 " + str);
			}
			catch (Exception ex)
			{
				Logger.Exception(this, ex);
			}
		}

		/// <summary>
		/// Recomputes btn_add visibility every time the window is shown or hidden. The rules run in
		/// order and later ones override earlier ones. With no open-account URL and no broker-list
		/// URL it is hidden. The AlgoStarsOEM edition without M2 hides it, except for GALAXY system
		/// names. ShowOpenAccount "1" shows it to non-guests, "0" hides it, and any other value
		/// keeps the earlier result.
		/// </summary>
		private void ConnectionWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				string sOpenAccountUrl = Func.GetAppGlobalPermanentData("OpenAccountUrl", "");
				string sBrokerListUrl = Func.GetAppGlobalPermanentData("BrokerListUrl", "");
				if (sOpenAccountUrl == "" && sBrokerListUrl == "")
				{
					btn_add.Visibility = Visibility.Collapsed;
				}

                if (Common.version_type == Common.VersionType.AlgoStarsOEM && !Common.IsM2)
                {
                    btn_add.Visibility = Visibility.Collapsed;

                    if (MainContent.TCSystemName.StartsWith("GALAXY"))
                    {
                        btn_add.Visibility = Visibility.Visible;
                    }
                }

                string ShowOpenAccount = Func.GetAppGlobalPermanentData("ShowOpenAccount", "");
                if (ShowOpenAccount == "1")
                {
                    if (Common.isGuest)
                    {
                        btn_add.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btn_add.Visibility = Visibility.Visible;
                    }
                }
                else if (ShowOpenAccount == "0")
                {
                    btn_add.Visibility = Visibility.Collapsed;
                }
            }
			catch (Exception)
			{
            }
		}

		/// <summary>
		/// Gives the login grid a -4 bottom margin while connDatas_login is empty and none
		/// otherwise. UpdateDataStatus calls this after each round of moves.
		/// </summary>
		public void UpdateDataGridHeight()
		{
			try
			{
				if (connDatas_login.Count == 0)
				{
					dataGrid_login.Margin = new Thickness(0, 0, 0, -4);
				}
				else
				{
					dataGrid_login.Margin = new Thickness(0, 0, 0, 0);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Ctrl+F toggles the filter bar. Hiding the bar clears its text, which through
		/// textBox_filter_TextChanged removes both filters at once.
		/// </summary>
		private void ConnectionWindow_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				{
					if (e.Key == Key.F)
					{
						if (this.stackPanel_filter.Visibility == Visibility.Visible)
						{
							this.stackPanel_filter.Visibility = Visibility.Collapsed;
							textBox_filter.Text = "";
						}
						else
						{
							this.stackPanel_filter.Visibility = Visibility.Visible;
							textBox_filter.Focus();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Selecting a row in one grid clears the selection in the other, so at most one row is
		/// selected across both grids.
		/// </summary>
		private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (dataGrid.SelectedItem != null)
				{
					dataGrid_login.SelectedIndex = -1;
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		private void dataGrid_login_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (dataGrid_login.SelectedItem != null)
				{
					dataGrid.SelectedIndex = -1;
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Hooks the close button and the draggable title bar when the current template contains
		/// those named parts. A template without them simply gets neither behavior.
		/// </summary>
		public override void OnApplyTemplate()
		{
			Button btnCloseWindow = this.GetTemplateChild("PART_Close") as Button;
			if (btnCloseWindow != null)
			{
				btnCloseWindow.Click += new RoutedEventHandler(btn_close_Click);
			}

			Border moveBorder = this.GetTemplateChild("PART_TITLEBAR") as Border;
			if (moveBorder != null)
			{
				moveBorder.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
			}
		}
		/// <summary>
		/// Hides instead of closing, in line with ConnectionWindow_Closing, and hands focus back to
		/// the main window.
		/// </summary>
		private void btn_close_Click(object sender, RoutedEventArgs e)
		{
			this.Hide();
			Application.Current.MainWindow.Activate();
		}

		private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				this.DragMove();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Moves each row to the collection that matches its Status: 0 goes to connDatas, 1 or 2 to
		/// connDatas_login, and other values stay where they are. Both loops walk a ToList snapshot
		/// because they change the collection they read, and Contains skips rows already gone. A
		/// selected row stays selected in its new grid.
		/// </summary>
		public void UpdateDataStatus()
		{
			try
			{
				foreach (ConnectionData data in connDatas_login.ToList())
				{
					if (connDatas_login.Contains(data))
					{
						if (data.Status == 0)
						{
							bool bSelected = false;
							if (self.dataGrid_login.SelectedItem == data)
							{
								bSelected = true;
							}

							connDatas_login.Remove(data);
							connDatas.Add(data);

							if (bSelected)
							{
								self.dataGrid.SelectedItem = data;
								self.dataGrid_login.SelectedItem = null;
								// Scrolling waits until ContextIdle so the sorted view has placed
								// the moved row first.
								this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
								{
									self.dataGrid.ScrollIntoView(data);
								}));
							}

							// A queued row that has just dropped to Status 0 is logged in again.
							// Passing bDisconnectAndConnect true makes DoLogInOut fetch the stored
							// password instead of asking for one.
							if (list_disconnectAndConnect.Contains(data))
							{
								list_disconnectAndConnect.Remove(data);

								if (Common.IsTW)
								{
									Func.SystemLogger(Define.LogStatus.debug, this, $"[UpdateDataStatus] 斷線重連 DoLogInOut BrokerID={data.BrokerID} SelectBrokerID={data.SelectBrokerID} InventorID={Util.MaskID(data.InventorID)}");
								}
								else
								{
									Func.SystemLogger(Define.LogStatus.debug, this, $"[UpdateDataStatus] 斷線重連 DoLogInOut BrokerID={data.BrokerID} SelectBrokerID={data.SelectBrokerID} InventorID={data.InventorID}");
								}

								DoLogInOut(data, "", "", null, null, null, true);
							}
						}
					}
				}

				foreach (ConnectionData data in connDatas.ToList())
				{
					if (connDatas.Contains(data))
					{
						if (data.Status == 1 || data.Status == 2)
						{
							bool bSelected = false;
							if (self.dataGrid.SelectedItem == data)
							{
								bSelected = true;
							}

							connDatas.Remove(data);
							connDatas_login.Add(data);

							if (bSelected)
							{
								self.dataGrid_login.SelectedItem = data;
								self.dataGrid.SelectedItem = null;
								this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
								{
									self.dataGrid_login.ScrollIntoView(data);
								}));
							}
						}
					}
				}

				UpdateDataGridHeight();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Commits pending edits in both grids, then refreshes both views so the sort picks up
		/// changed Status values or names. DataGrid.CommitEdit with no arguments commits one level
		/// per call, so the first call ends a cell edit and the second ends the row edit. Without a
		/// constructed window, self is null and the error is only logged.
		/// </summary>
		public static void RefreshView()
		{
			try
			{
				self.dataGrid_login.CommitEdit();

				self.dataGrid_login.CommitEdit();

				self.dataGrid.CommitEdit();

				self.dataGrid.CommitEdit();

				if (view_login != null)
				{
					view_login.Refresh();
				}

				if (view != null)
				{
					view.Refresh();
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		private void image_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.Hide();
		}
		/// <summary>
		/// Cancelling the close keeps the instance and its static state alive; the window is hidden
		/// and shown again later.
		/// </summary>
		private void ConnectionWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.Hide();
			e.Cancel = true;
		}

		/// <summary>
		/// DoLogInOut decides between login and logout from data.Status, so this handler and
		/// btn_disconnect_Click differ only in what they log.
		/// </summary>
		private void btn_connect_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The button's Tag carries the row's ConnectionData; a null Tag leaves data null
				// and nothing happens.
				ConnectionData data = (sender as Button).Tag as ConnectionData;
				if (data != null)
				{
					Func.SystemLogger(Define.LogStatus.debug, this, "[btn_connect_Click] BrokerID=" + data.BrokerID + " SelectBrokerID = " + data.SelectBrokerID + " InventorID = " + data.InventorID);
					this.DoLogInOut(data);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		private void btn_disconnect_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ConnectionData data = (sender as Button).Tag as ConnectionData;
				if (data != null)
				{
					if (Common.IsTW)
					{
						Func.SystemLogger(Define.LogStatus.debug, this, $"[btn_disconnect_Click] BrokerID={data.BrokerID} SelectBrokerID={data.SelectBrokerID} InventorID={Util.MaskID(data.InventorID)}");
					}
					else
					{
						Func.SystemLogger(Define.LogStatus.debug, this, $"[btn_disconnect_Click] BrokerID={data.BrokerID} SelectBrokerID={data.SelectBrokerID} InventorID={data.InventorID}");
					}

					this.DoLogInOut(data);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Logs out the first row in connDatas_login whose SelectBrokerID and InventorID match, and
		/// queues that row. The login happens later, in UpdateDataStatus, once the row reaches
		/// Status 0. The Contains check keeps a repeated call from queuing the row twice, and with
		/// no matching row nothing happens.
		/// </summary>
		public void DisconnectAndConnect(string brokerid, string account)
		{
			if (Common.IsTW)
			{
				Func.SystemLogger(Define.LogStatus.debug, this, $"[DisconnectAndConnect] 斷線重連 brokerid={brokerid} account={Util.MaskID(account)}");
			}
			else
			{
				Func.SystemLogger(Define.LogStatus.debug, this, $"[DisconnectAndConnect] 斷線重連 brokerid={brokerid} account={account}");
			}

			try
			{
				foreach (ConnectionData data in connDatas_login.ToList())
				{
					if (data.SelectBrokerID == brokerid && data.InventorID == account)
					{
						if (!list_disconnectAndConnect.Contains(data))
						{
							list_disconnectAndConnect.Add(data);
						}

						if (Common.IsTW)
						{
							Func.SystemLogger(Define.LogStatus.debug, this, $"[DisconnectAndConnect] 斷線重連 Logout brokerid={data.SelectBrokerID} account={Util.MaskID(data.InventorID)}");
						}
						else
						{
							Func.SystemLogger(Define.LogStatus.debug, this, $"[DisconnectAndConnect] 斷線重連 Logout brokerid={data.SelectBrokerID} account={data.InventorID}");
						}

						MainContent.TradeAccountAPI.Logout(data.SelectBrokerID, data.InventorID);

						break;
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Changes one account's connection by Status: 2 logs out, 0 logs in, and any other Status
		/// only clears the row's entered secrets. On login the password comes from the row, from
		/// the stored account password, or from ConnectSettingWindow. It is then packed with quote,
		/// PIN or certificate parts into one string for TradeAccountAPI.Login.
		/// CommunicationPassword and DynamicPassword are service values sent separately.
		/// </summary>
		public void DoLogInOut(ConnectionData data, string CommunicationPassword = "", string DynamicPassword = "", string PIN = null, string CertPath = null, string CertPwd = null, bool bDisconnectAndConnect = false)
		{
			Func.SystemLogger(Define.LogStatus.debug, this, "[DoLogInOut] BrokerID=" + data.BrokerID + " SelectBrokerID=" + data.SelectBrokerID + " InventorID =" + data.InventorID);
			try
			{
				// The broker is SelectBrokerID, falling back to BrokerID, cut at the first comma;
				// for example "B01,B02" gives "B01". A comma at position 0 is left in place
				// because the test is IndexOf > 0.
				string brokerID = data.SelectBrokerID;

				if (string.IsNullOrEmpty(data.SelectBrokerID))
				{
					brokerID = data.BrokerID;
				}

				if (brokerID.IndexOf(",") > 0)
				{
					brokerID = brokerID.Split(',')[0];
				}

				if (data.Status == 2)
				{
					MainContent.TradeAccountAPI.Logout(brokerID, data.InventorID);

					if (Common.IsTW)
					{
						Func.SystemLogger(Define.LogStatus.debug, this, $"[DoLogInOut] TradeAccountAPI.Logout BrokerID={brokerID} InventorID={Util.MaskID(data.InventorID)}");
					}
					else
					{
						Func.SystemLogger(Define.LogStatus.debug, this, $"[DoLogInOut] TradeAccountAPI.Logout BrokerID={brokerID} InventorID={data.InventorID}");
					}

					//手動登出 JALRELOR 取消自動重連
					if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
					{
						// Auto login is read first, so SetAutoLogin is called only when it is
						// currently on.
						int nAutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(brokerID, data.InventorID);
						if (Common.IsTW)
						{
							Func.SystemLogger(Define.LogStatus.debug, this, $"[DoLogInOut] GetAutoLogin BrokerID={brokerID} InventorID={Util.MaskID(data.InventorID)} AutoLogin={nAutoLogin}");
						}
						else
						{
							Func.SystemLogger(Define.LogStatus.debug, this, $"[DoLogInOut] GetAutoLogin BrokerID={brokerID} InventorID={data.InventorID} AutoLogin={nAutoLogin}");
						}
						if (nAutoLogin != 0)
						{
							MainContent.TradeAccountAPI.SetAutoLogin(brokerID, data.InventorID, 0);
							if (Common.IsTW)
							{
								Func.SystemLogger(Define.LogStatus.debug, this, $"[DoLogInOut] JALRELOR 手動登出 取消自動重連 SetAutoLogin BrokerID={brokerID} InventorID={Util.MaskID(data.InventorID)} AutoLogin={0}");
							}
							else
							{
								Func.SystemLogger(Define.LogStatus.debug, this, $"[DoLogInOut] JALRELOR 手動登出 取消自動重連 SetAutoLogin BrokerID={brokerID} InventorID={data.InventorID} AutoLogin={0}");
							}
						}
					}
				}
				else if (data.Status == 0)
				{
					// Applies this edition's trade-count limit, from which SIM brokers (adapter
					// name starting with AlgoTradeSIM) are exempt; a broker missing from
					// dict_broker_adapter counts as non-SIM. For a non-SIM target, non-SIM rows in
					// connDatas_login are counted. Login is refused with a dialog when tradecc is
					// non-negative and not above that count. For example, tradecc 2 with two such
					// rows blocks a third, while a negative tradecc never blocks.
					if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
					{
						//非SIM
						if (!TradeAccount.dict_broker_adapter.ContainsKey(brokerID) ||
						    !TradeAccount.dict_broker_adapter[brokerID].StartsWith("AlgoTradeSIM")
						)
						{
							int count = 0;
							foreach (ConnectionData connData in ConnectionWindow.connDatas_login)
							{
								//非SIM
								if (!TradeAccount.dict_broker_adapter.ContainsKey(connData.SelectBrokerID) ||
								    !TradeAccount.dict_broker_adapter[connData.SelectBrokerID].StartsWith("AlgoTradeSIM")
								)
								{
									count++;
								}
							}

							if (MainContent.tradecc >= 0 && MainContent.tradecc <= count)
							{
								DialogWindow dialog = new DialogWindow((int)DialogWindow.Properties.ErrMsg_OnlyCanCreateTradeAccount, true);
								try
								{
									if (Application.Current.MainWindow.IsLoaded) dialog.Owner = Application.Current.MainWindow;
									if (MainContent.MainWindowPostfix == "4") dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
								}
								catch (Exception)
								{
									dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
									dialog.ShowInTaskbar = true;
									dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
								}

								dialog.ShowDialog();

								// This early return also skips the clearing of the row's secrets
								// at the end.
								return;
							}
						}
					}


					string CommunicationPassword_temp = "";
					string DynamicPassword_temp = "";

					if (CommunicationPassword_temp == "xxxxxxxxxx" ||
					    CommunicationPassword_temp == "øøøøøøøøøø")
					{
						CommunicationPassword_temp = "";
					}
					if (DynamicPassword_temp == "xxxxxxxxxx" ||
					    DynamicPassword_temp == "øøøøøøøøøø")
					{
						DynamicPassword_temp = "";
					}

					// A typed password is re-encoded character by character: each character goes
					// through Common.DecryptChar and then memberAPI.IceEncode, and the results are
					// joined with '|'. A three-character password thus becomes "e1|e2|e3". Null,
					// empty and the two fixed strings compared here count as no password.
					if (data.Password != null && data.Password != "" && data.Password != "xxxxxxxxxx" &&
					    data.Password != "øøøøøøøøøø")
					{
						string pwd = data.Password;
						for (int i = 0; i < pwd.Length; i++)
						{
							char ch = Common.DecryptChar(pwd[i]);
							if (CommunicationPassword_temp.Length > 0)
							{
								CommunicationPassword_temp += "|";
							}

							CommunicationPassword_temp += MainContent.memberAPI.IceEncode(Convert.ToSByte(ch));
						}
					}

					// The quote password goes through the same per-character encoding into
					// DynamicPassword_temp.
					if (data.Password_Quote != null && data.Password_Quote != "" && data.Password_Quote != "xxxxxxxxxx" &&
					    data.Password_Quote != "øøøøøøøøøø")
					{
						string pwd = data.Password_Quote;
						for (int i = 0; i < pwd.Length; i++)
						{
							char ch = Common.DecryptChar(pwd[i]);
							if (DynamicPassword_temp.Length > 0)
							{
								DynamicPassword_temp += "|";
							}

							DynamicPassword_temp += MainContent.memberAPI.IceEncode(Convert.ToSByte(ch));
						}
					}

					bool issim = false;
					if (TradeAccount.dict_broker_adapter.ContainsKey(brokerID) &&
					    TradeAccount.dict_broker_adapter[brokerID].StartsWith("AlgoTradeSIM"))
					{
						issim = true;
					}

					// The broker group is a second key for the remember-password list, beside the
					// broker ID.
					string brokergroup = MainContent.TradeAccountAPI.GetBrokerGroup(brokerID);

					Func.SystemLogger(Define.LogStatus.debug, this,
						"[DoLogInOut]........password length=" + CommunicationPassword_temp.Length);
					Func.SystemLogger(Define.LogStatus.debug, this,
						"[DoLogInOut]........list_broker_acc_remember_pwd Contains=" +
						MainContent.list_broker_acc_remember_pwd.Contains(brokerID + "-" + data.InventorID));
					Func.SystemLogger(Define.LogStatus.debug, this, "[DoLogInOut]........brokerid=" + brokerID);
					Func.SystemLogger(Define.LogStatus.debug, this, "[DoLogInOut]........isSIM=" + issim);
					if (Common.IsTW)
					{
						Func.SystemLogger(Define.LogStatus.debug, this,
							"[DoLogInOut]........InventorID=" + Util.MaskID(data.InventorID));
					}
					else
					{
						Func.SystemLogger(Define.LogStatus.debug, this,
							"[DoLogInOut]........InventorID=" + data.InventorID);
					}

					Func.SystemLogger(Define.LogStatus.debug, this,
						"[DoLogInOut]........AutoLogin=" + data.AutoLogin);
					Func.SystemLogger(Define.LogStatus.debug, this, "[DoLogInOut]........bDisconnectAndConnect=" +
					                                                bDisconnectAndConnect);
					Func.SystemLogger(Define.LogStatus.debug, this, "[DoLogInOut]........IsTC4=" + Common.IsTC4);
					// The stored password is fetched when nothing was typed and the account is
					// remembered under its broker or group, uses an ALGO or SIM broker, is a y000
					// or DCORESIM account, or IsTC4 is set. By operator precedence, AutoLogin 1 or
					// a reconnect also trigger the fetch even when a password was typed. A
					// non-empty stored value then replaces the typed one.
					if (CommunicationPassword_temp == "" &&
					    (MainContent.list_broker_acc_remember_pwd.Contains(brokerID + "-" + data.InventorID) ||
					     MainContent.list_broker_acc_remember_pwd.Contains(brokergroup + "-" + data.InventorID) ||
					     brokerID.ToUpper().StartsWith("ALGO") || issim || data.InventorID.StartsWith("y000") ||
					     data.InventorID.ToUpper().StartsWith("DCORESIM") || Common.IsTC4) || data.AutoLogin == 1 ||
					    bDisconnectAndConnect)
					{
						string pwdtotal = MainContent.TradeAccountAPI.GetAccountPassword(brokerID, data.InventorID);
						if (string.IsNullOrEmpty(pwdtotal))
						{
							Func.SystemLogger(Define.LogStatus.debug, this,
								"[DoLogInOut] GetAccountPassword(" + brokerID + "," + data.InventorID +
								") password is empty");
						}
						else
						{
							Func.SystemLogger(Define.LogStatus.debug, this,
								"[DoLogInOut] GetAccountPassword(" + brokerID + "," + data.InventorID + ") OK");

							// The stored value may contain separator_PIN. For a NeedPIN account
							// only the text before it is kept. Otherwise its first two fields
							// become CertPwd and CertPath, overriding the arguments, and pwdtotal
							// keeps its full text.
							if (pwdtotal.IndexOf(Common.separator_PIN) >= 0)
							{
								var temp = pwdtotal.Split(new string[] {Common.separator_PIN}, StringSplitOptions.None);
								if (data.NeedCert == NeedCertType.NeedPIN)
								{
									pwdtotal = temp[0];
								}
								else
								{
									CertPwd = temp[0];
									CertPath = temp[1];
								}
							}

							// A stored value with separator_Quote splits into password, quote
							// account ID and quote password; missing parts stay empty. The quote
							// account ID is used only when the row has none.
							if (pwdtotal.IndexOf(Common.separator_Quote) >= 0)
							{
								var temp = pwdtotal.Split(new string[] {Common.separator_Quote},
									StringSplitOptions.None);
								string password = "";
								string password_quote = "";
								string inventorid_quote = "";
								password = temp[0].Trim();
								if (temp.Length > 1)
								{
									inventorid_quote = temp[1];
								}

								if (temp.Length > 2)
								{
									password_quote = temp[2];
								}

								CommunicationPassword_temp = password;

								DynamicPassword_temp = password_quote;

								if (data.InventorID_Quote == "")
								{
									data.InventorID_Quote = inventorid_quote;
								}
							}
							else
							{
								CommunicationPassword_temp = pwdtotal;
							}
						}
					}

					// With no password found from any source, the row's Password is blanked as
					// well.
					if (string.IsNullOrEmpty(CommunicationPassword_temp))
					{
						data.Password = "";
					}

					// Login is deferred to ConnectSettingWindow, opened with its login button
					// visible, when the service password is required but not supplied. It is also
					// deferred when the account password is empty, or a quote password is needed
					// and missing, using the row's NeedQuotePwd as it was before the refresh
					// below. The dialog is modal, and GrayWindow(false) runs after it closes.
					if (Common.EnableCommunicationPassword == "1" && string.IsNullOrEmpty(CommunicationPassword))
					{
						Func.SystemLogger(Define.LogStatus.debug, this,
							"[DoLogInOut] EnableCommunicationPassword=" + Common.EnableCommunicationPassword +
							" CommunicationPassword is empty!!");

						ConnectSettingWindow connectSettingWindow = new ConnectSettingWindow(data);
						try
						{
							// Owner is set only while this window is loaded; any failure is
							// ignored and the dialog opens without an owner.
							if (this.IsLoaded)
								connectSettingWindow.Owner = this;
						}
						catch (Exception)
						{
						}

						connectSettingWindow.btn_login.Visibility = Visibility.Visible;
						connectSettingWindow.ShowDialog();

						MainContent.GrayWindow(false);
					}
					else if (CommunicationPassword_temp == "" ||
					         (data.NeedQuotePwd == "1" && DynamicPassword_temp == ""))
					{
						Func.SystemLogger(Define.LogStatus.debug, this,
							"[DoLogInOut] password is empty or password_quote is empty!! NeedQuotePwd=" +
							data.NeedQuotePwd);

						Func.SystemLogger(Define.LogStatus.debug, this, "[DoLogInOut]........open ConnectSettingWindow");
						ConnectSettingWindow connectSettingWindow = new ConnectSettingWindow(data);
						try
						{
							if (this.IsLoaded)
								connectSettingWindow.Owner = this;
						}
						catch (Exception)
						{
						}

						connectSettingWindow.btn_login.Visibility = Visibility.Visible;
						connectSettingWindow.ShowDialog();

						MainContent.GrayWindow(false);
					}
					else
					{
						// Service passwords are handed to memberAPI only when their feature flags
						// are "1".
						if (Common.EnableCommunicationPassword == "1")
						{
							MainContent.memberAPI.SetGeneralService("CommunicationPassword",
								CommunicationPassword);
						}

						if (Common.EnableDynamicPassword == "1")
						{
							MainContent.memberAPI.SetGeneralService("DynamicPassword", DynamicPassword);
						}


						// NeedQuotePwd is re-read from the API permission, so the branch below
						// follows that value rather than the row's earlier one. "0" or empty means
						// a single account password.
						string strNeedQuotePwd = MainContent.TradeAccountAPI.GetPermission(brokerID, "NeedQuotePwd");
						data.NeedQuotePwd = strNeedQuotePwd;

						if (data.NeedQuotePwd == "0" || data.NeedQuotePwd == "")
						{
							string password = CommunicationPassword_temp;
							if (data.NeedCert == NeedCertType.NeedPIN)
							{
								// A PIN is appended when it is given and either differs from the
								// fixed string or PINSamePwd is set; with PINSamePwd the marker
								// Common.strPINSamePwd is sent instead. A PIN failing
								// CheckAccountFormat(2, ...) shows the PIN1Format dialog on
								// MainContent's dispatcher. The method then returns before logging
								// in and before clearing the row's secrets.
								if (PIN != null && (PIN != "xxxxxxxxxx" || data.PINSamePwd))
								{
									if (data.PINSamePwd)
									{
										password = password + Common.separator_PIN + Common.strPINSamePwd;
									}
									else
									{
										if (!Common.CheckAccountFormat(2, PIN))
										{
											MainContent.self.Dispatcher.BeginInvoke(
												System.Windows.Threading.DispatcherPriority.Normal,
												new ThreadStart(delegate
												{
													DialogWindow dialog = new DialogWindow(
														(int) DialogWindow.Properties.PIN1Format, true, "", "", true);
													try
													{
														if (MainContent.loginWin != null &&
														    MainContent.loginWin.IsLoaded)
															dialog.Owner = MainContent.loginWin;
														else
															dialog.ShowInTaskbar = true;
													}
													catch (Exception)
													{
														dialog.WindowStartupLocation =
															WindowStartupLocation.CenterScreen;
														dialog.ShowInTaskbar = true;
													}

													dialog.ShowDialog();
												}));

											return;
										}

										// Result is password, separator_PIN, PIN.
										password = password + Common.separator_PIN + PIN;
									}
								}
							}
							else if (data.NeedCert == NeedCertType.NeedPathPwd && !string.IsNullOrEmpty(CertPath) &&
							         !string.IsNullOrEmpty(CertPwd) && CertPwd != "xxxxxxxxxx")
							{
								//endpoint 無法處理 \ 故兩個\會被轉成一個\
								CertPath = CertPath.Replace("\\", "\\\\");
								// Certificate login appends separator_PIN, CertPwd, separator_PIN
								// and the path, with every single backslash in the path already
								// doubled.
								password = password + Common.separator_PIN + CertPwd + Common.separator_PIN +
								           CertPath;
							}

							// Options ride on the server name as "||key=value" pairs; for example
							// broker B01 with LicenseKey K and AppID A gives
							// "B01||LicenseKey=K||AppID=A".
							string tradeserver = brokerID;
							if (!string.IsNullOrEmpty(data.LicenseKey))
							{
								tradeserver += "||LicenseKey=" + data.LicenseKey;
							}

							if (!string.IsNullOrEmpty(data.AppID))
							{
								tradeserver += "||AppID=" + data.AppID;
							}
							
							MainContent.TradeAccountAPI.Login(tradeserver, data.InventorID, password, 0);

							if (Common.IsTW)
							{
								Func.SystemLogger(Define.LogStatus.debug, this,
									"TradeAccountAPI.Login BrokerID=" + brokerID + " InventorID=" +
									Util.MaskID(data.InventorID));
							}
							else
							{
								Func.SystemLogger(Define.LogStatus.debug, this,
									"TradeAccountAPI.Login BrokerID=" + brokerID + " InventorID=" + data.InventorID);
							}

						}
						else
						{
							// Quote layout is password, separator_Quote, quote account ID,
							// separator_Quote, quote password. PIN or certificate parts are then
							// appended exactly as in the single-password branch.
							string password = CommunicationPassword_temp +
							                  Common.separator_Quote
							                  + data.InventorID_Quote + Common.separator_Quote
							                  + DynamicPassword_temp;

							if (data.NeedCert == NeedCertType.NeedPIN)
							{
								if (PIN != null && (PIN != "xxxxxxxxxx" || data.PINSamePwd))
								{
									if (data.PINSamePwd)
									{
										password = password + Common.separator_PIN + Common.strPINSamePwd;
									}
									else
									{
										if (!Common.CheckAccountFormat(2, PIN))
										{
											MainContent.self.Dispatcher.BeginInvoke(
												System.Windows.Threading.DispatcherPriority.Normal,
												new ThreadStart(delegate
												{
													DialogWindow dialog = new DialogWindow(
														(int) DialogWindow.Properties.PIN1Format, true, "", "", true);
													try
													{
														if (MainContent.loginWin != null &&
														    MainContent.loginWin.IsLoaded)
															dialog.Owner = MainContent.loginWin;
														else
															dialog.ShowInTaskbar = true;
													}
													catch (Exception)
													{
														dialog.WindowStartupLocation =
															WindowStartupLocation.CenterScreen;
														dialog.ShowInTaskbar = true;
													}

													dialog.ShowDialog();
												}));

											return;
										}

										password = password + Common.separator_PIN + PIN;
									}
								}
							}
							else if (data.NeedCert == NeedCertType.NeedPathPwd && !string.IsNullOrEmpty(CertPath) &&
							         !string.IsNullOrEmpty(CertPwd) && CertPwd != "xxxxxxxxxx")
							{
								//endpoint 無法處理 \ 故兩個\會被轉成一個\
								CertPath = CertPath.Replace("\\", "\\\\");
								password = password + Common.separator_PIN + CertPwd + Common.separator_PIN +
								           CertPath;
							}

							string tradeserver = brokerID;
							if (!string.IsNullOrEmpty(data.LicenseKey))
							{
								tradeserver += "||LicenseKey=" + data.LicenseKey;
							}

							if (!string.IsNullOrEmpty(data.AppID))
							{
								tradeserver += "||AppID=" + data.AppID;
							}

							MainContent.TradeAccountAPI.Login(tradeserver, data.InventorID, password, 0);

							if (Common.IsTW)
							{
								Func.SystemLogger(Define.LogStatus.debug, this,
									"TradeAccountAPI.Login BrokerID=" + brokerID + " InventorID=" +
									Util.MaskID(data.InventorID) + " InventorID_Quote=" + data.InventorID_Quote);
							}
							else
							{
								Func.SystemLogger(Define.LogStatus.debug, this,
									"TradeAccountAPI.Login BrokerID=" + brokerID + " InventorID=" + data.InventorID +
									" InventorID_Quote=" + data.InventorID_Quote);
							}
						}

						// Brings this window forward once either login request has been sent.
						Activate();
					}
				}

				// Every path that reaches this point clears the entered secrets and the quote
				// account ID, including after ConnectSettingWindow closes. The next call therefore
				// starts from the stored password or a new prompt.
				data.Password = "";
				data.Password_Quote = "";
				data.InventorID_Quote = "";
				data.PIN = "";
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}



		/// <summary>
		/// Asks for confirmation, then removes the account through memberAPI using the row's raw
		/// BrokerID, without the SelectBrokerID fallback or the comma cut. It then publishes
		/// App_TradeAccountUpdate with type 2 and a one-element array holding the row's IDs, its
		/// name and Status 0. The row itself stays in its collection here.
		/// </summary>
		private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				ConnectionData data = (sender as Image).Tag as ConnectionData;
				if (data != null)
				{
					DialogWindow dialog = new DialogWindow((int)DialogWindow.Properties.Yes_No_Cancel, true);
					dialog.Owner = this;
					dialog.ShowDialog();
					// DialogResult is null when the dialog closes without a choice; only true goes
					// on to remove the account.
					if (dialog.DialogResult != null)
					{
						if ((bool)dialog.DialogResult)
						{
							MainContent.memberAPI.RemoveTradeAccount(data.BrokerID, data.InventorID);
							if (Common.IsTW)
							{
								Func.SystemLogger(Define.LogStatus.debug, this, "memberAPI.RemoveTradeAccount BrokerID=" + data.BrokerID + " InventorID=" + Util.MaskID(data.InventorID));
							}
							else
							{
								Func.SystemLogger(Define.LogStatus.debug, this, "memberAPI.RemoveTradeAccount BrokerID=" + data.BrokerID + " InventorID=" + data.InventorID);
							}
							

							// A failure while publishing is logged on its own and does not undo
							// the removal above.
							try
							{
								JArray jarray = new JArray();
								JObject jobject = new JObject();
								jobject["BrokerID"] = data.BrokerID;
								jobject["InventorID"] = data.InventorID;
								jobject["InventorName"] = data.InventorName;
								jobject["Status"] = 0;
								jarray.Add(jobject);

								string s = jarray.ToString(Formatting.None);
								Func.SystemLogger(Define.LogStatus.debug, this, "send topic App_TradeAccountUpdate " + (2).ToString() + " " + s);
								MainContent.memberAPI.TopicPublish("App_TradeAccountUpdate", 2, s, "");
							}
							catch (Exception ex)
							{
								Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Opens the change-password dialog for the row, named as "BrokerName:broker-InventorID",
		/// for example "Name:B01-123", using the same broker resolution as DoLogInOut.
		/// </summary>
		private void image_changePwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				ConnectionData data = (sender as Image).Tag as ConnectionData;

				string brokerID = data.SelectBrokerID;

				if (string.IsNullOrEmpty(data.SelectBrokerID))
				{
					brokerID = data.BrokerID;
				}

				if (brokerID.IndexOf(",") > 0)
				{
					brokerID = brokerID.Split(',')[0];
				}

				if (data != null)
				{
					DialogWindow_ChangePassword dialog =
						new DialogWindow_ChangePassword((int) DialogWindow_ChangePassword.Properties.ChangePwd, false);
					dialog.m_broker_account = data.BrokerName + ":" + brokerID + "-" +
					                          data.InventorID;
					dialog.Title = Func.GetResource("SM.k147", "Change Trade Password").ToString(); //修改交易密碼
					dialog.Owner = this;
					dialog.ShowInTaskbar = false;
					dialog.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Opens ConnectSettingWindow for the row without the login button that DoLogInOut shows.
		/// </summary>
		private void image_setting_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				ConnectionData data = (sender as Image).Tag as ConnectionData;
				if (data != null)
				{
					ConnectSettingWindow connectSettingWindow = new ConnectSettingWindow(data);
					connectSettingWindow.Owner = this;
					connectSettingWindow.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		private void btn_add_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MainContent.OpenTradeAccount(0, this);
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		private void btn_ok_Click(object sender, RoutedEventArgs e)
		{
			this.Hide();
		}
		/// <summary>
		/// Keeps the row's flag and MainContent.list_autoCheckSettlement_account in step under key
		/// "BrokerID-InventorID"; the Contains checks keep keys unique. DontShowSettlementMsg.txt
		/// is then overwritten with one key per line, so the file always mirrors the whole list.
		/// </summary>
		private void checkBox_autoCheckSettlement_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				CheckBox cb = (sender as CheckBox);
				if (cb.Tag != null)
				{
					ConnectionData data = cb.Tag as ConnectionData;
					// The bool cast needs IsChecked to be non-null; a null value throws and ends
					// in the logged catch.
					if ((bool)cb.IsChecked)
					{
						data.AutoCheckSettlement = 1;

						if (!MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID))
						{
							MainContent.list_autoCheckSettlement_account.Add(data.BrokerID + "-" + data.InventorID);
							Func.SystemLogger(Define.LogStatus.debug, this, "[checkBox_autoCheckSettlement_Click] list_autoCheckSettlement_account Add " + data.BrokerID + "-" + data.InventorID);
						}
					}
					else
					{
						data.AutoCheckSettlement = 0;

						if (MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID))
						{
							MainContent.list_autoCheckSettlement_account.Remove(data.BrokerID + "-" + data.InventorID);
							Func.SystemLogger(Define.LogStatus.debug, this, "[checkBox_autoCheckSettlement_Click] list_autoCheckSettlement_account Remove " + data.BrokerID + "-" + data.InventorID);
						}
					}

					System.IO.StreamWriter sw = new System.IO.StreamWriter(Prop.AppUsersRootPath + "DontShowSettlementMsg.txt");
					foreach (var item in MainContent.list_autoCheckSettlement_account)
					{
						sw.WriteLine(item);
					}

					sw.Close();
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Checking adds the account to the remember-password list under both the broker key and
		/// the broker-group key, saving after each new addition, then enables auto login. These
		/// keys are what DoLogInOut checks before fetching the stored password. Unchecking only
		/// disables auto login and leaves both keys in the list.
		/// </summary>
		private void checkBox_autoLogin_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				CheckBox cb = (sender as CheckBox);
				if (cb.Tag != null)
				{
					ConnectionData data = cb.Tag as ConnectionData;

					if (data != null)
					{
						string brokerID = data.SelectBrokerID;

						if (string.IsNullOrEmpty(data.SelectBrokerID))
						{
							brokerID = data.BrokerID;
						}

						if (brokerID.IndexOf(",") > 0)
						{
							brokerID = brokerID.Split(',')[0];
						}

						if ((bool)cb.IsChecked)
						{
							string brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(brokerID);

							if (!MainContent.list_broker_acc_remember_pwd.Contains(brokerID + "-" + data.InventorID))
							{
								MainContent.list_broker_acc_remember_pwd.Add(brokerID + "-" + data.InventorID);

								MainContent.SaveTradeAccountRememberPwd();
							}

							if (!MainContent.list_broker_acc_remember_pwd.Contains(brokerGroup + "-" + data.InventorID))
							{
								MainContent.list_broker_acc_remember_pwd.Add(brokerGroup + "-" + data.InventorID);

								MainContent.SaveTradeAccountRememberPwd();
							}

							MainContent.TradeAccountAPI.SetAutoLogin(brokerID, data.InventorID, 1);
							if (Common.IsTW)
							{
								Func.SystemLogger(Define.LogStatus.debug, this,
									"SetAutoLogin BrokerID=" + brokerID + " InventorID=" + Util.MaskID(data.InventorID) +
									" AutoLogin=" + 1);
							}
							else
							{
								Func.SystemLogger(Define.LogStatus.debug, this,
									"SetAutoLogin BrokerID=" + brokerID + " InventorID=" + data.InventorID +
									" AutoLogin=" + 1);
							}

						}
						else
						{
							MainContent.TradeAccountAPI.SetAutoLogin(brokerID, data.InventorID, 0);
							if (Common.IsTW)
							{
								Func.SystemLogger(Define.LogStatus.debug, this,
									"SetAutoLogin BrokerID=" + brokerID + " InventorID=" + Util.MaskID(data.InventorID) +
									" AutoLogin=" + 0);
							}
							else
							{
								Func.SystemLogger(Define.LogStatus.debug, this, "SetAutoLogin BrokerID=" + brokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 0);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		private void checkBox_quoteSource_Click(object sender, RoutedEventArgs e)
		{
		}
		/// <summary>
		/// Escape hides the window through the same path as the close image.
		/// </summary>
		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				this.image_close_MouseLeftButtonUp(null, null);
			}
		}

		/// <summary>
		/// Empty text removes both filters immediately; any other text waits for the debounce
		/// timer.
		/// </summary>
		private void textBox_filter_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (textBox_filter.Text == "")
				{
					view_login.Filter = null;
					view.Filter = null;
				}
				else
				{
					StartFilterTimer();
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// One-shot timer with period 0: each keystroke restarts the 200 ms wait, so the filter is
		/// built only after typing pauses for 200 ms.
		/// </summary>
		System.Threading.Timer filter_timer = null;
		private void StartFilterTimer()
		{
			if (filter_timer == null)
			{
				filter_timer = new System.Threading.Timer(SetFilter, null, 200, 0);
			}
			else
			{
				filter_timer.Change(200, 0);
			}
		}

		/// <summary>
		/// Runs on a timer thread and drops the timer so the next keystroke creates a new one. It
		/// then builds both filters inside MainContent.sync.Send, where the text box is read and
		/// the views are changed. Matching is a lower-case substring test on InventorID or
		/// InventorName; for example "ab" matches the ID "XAB12". Items that are not ConnectionData
		/// always pass.
		/// </summary>
		private void SetFilter(object state)
		{
			if (filter_timer != null)
			{
				filter_timer.Dispose();
				filter_timer = null;
			}

			if (view != null)
			{
				MainContent.sync.Send(delegate
				{
					try
					{
						// The text is captured once and shared by both filter delegates.
						string acc = textBox_filter.Text.ToLower();
						view_login.Filter = delegate (object item)
						{
							if (acc == "")
							{
								return true;
							}

							ConnectionData data = item as ConnectionData;
							if (data != null)
							{
								if (data.InventorID.ToLower().Contains(acc) ||
								    data.InventorName.ToLower().Contains(acc))
								{
									return true;
								}
								else
								{
									return false;
								}
							}

							return true;
						};
						view.Filter = delegate (object item)
						{
							if (acc == "")
							{
								return true;
							}

							ConnectionData data = item as ConnectionData;
							if (data != null)
							{
								if (data.InventorID.ToLower().Contains(acc) ||
								    data.InventorName.ToLower().Contains(acc))
								{
									return true;
								}
								else
								{
									return false;
								}
							}

							return true;
						};
					}
					catch (Exception ex)
					{
						Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
					}
				}, null);
			}
		}

		/// <summary>
		/// Hiding the bar and clearing the text removes both filters through
		/// textBox_filter_TextChanged.
		/// </summary>
		private void btn_stop_filter_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.stackPanel_filter.Visibility = Visibility.Collapsed;
				textBox_filter.Text = "";
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// Owner is MainContent.connWin when it is set, otherwise the main window when it is loaded
		/// and DoNotShowMainWindow is not "1". Otherwise the dialog has no owner.
		/// </summary>
		private void image_reserveInfo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ReserveInfoWindow win = new ReserveInfoWindow((sender as Image).Tag as ConnectionData);

			if (MainContent.connWin != null)
			{
				win.Owner = MainContent.connWin;
			}
			else if (Application.Current.MainWindow.IsLoaded && MainContent.DoNotShowMainWindow != "1")
			{
				win.Owner = Application.Current.MainWindow;
			}

			win.ShowDialog();
		}

		/// <summary>
		/// Records the pair, then removes from each collection the first row whose BrokerID
		/// contains the given ID as a substring and whose InventorID matches exactly. For example
		/// "B01" matches a row with BrokerID "B01,B02". At most one row per collection is removed.
		/// </summary>
		public void DeleteAccount(string BrokerID, string InventorID)
		{
			try
			{
				if (Common.IsTW)
				{
					Func.SystemLogger(Define.LogStatus.debug, this, $"[DeleteAccount] BrokerID={BrokerID} InventorID={Util.MaskID(InventorID)}");
				}
				else
				{
					Func.SystemLogger(Define.LogStatus.debug, this, $"[DeleteAccount] BrokerID={BrokerID} InventorID={InventorID}");
				}

				dict_delete_broker_account[BrokerID] = InventorID;

				foreach (ConnectionData data in connDatas_login.ToList<ConnectionData>().Cast<ConnectionData>())
				{
					if (data.BrokerID.Contains(BrokerID) && data.InventorID == InventorID)
					{
						connDatas_login.Remove(data);
						if (Common.IsTW)
						{
							Func.SystemLogger(Define.LogStatus.debug, this, $"[DeleteAccount] 移除重複綁定(-11)的帳號 BrokerID={data.BrokerID} InventorID={Util.MaskID(data.InventorID)}");
						}
						else
						{
							Func.SystemLogger(Define.LogStatus.debug, this, $"[DeleteAccount] 移除重複綁定(-11)的帳號 BrokerID={data.BrokerID} InventorID={data.InventorID}");
						}
						break;
					}
				}

				foreach (ConnectionData data in connDatas.ToList<ConnectionData>().Cast<ConnectionData>())
				{
					if (data.BrokerID.Contains(BrokerID) && data.InventorID == InventorID)
					{
						connDatas.Remove(data);
						if (Common.IsTW)
						{
							Func.SystemLogger(Define.LogStatus.debug, this, $"[DeleteAccount] 移除重複綁定(-11)的帳號 BrokerID={data.BrokerID} InventorID={Util.MaskID(data.InventorID)}");
						}
						else
						{
							Func.SystemLogger(Define.LogStatus.debug, this, $"[DeleteAccount] 移除重複綁定(-11)的帳號 BrokerID={data.BrokerID} InventorID={data.InventorID}");
						}
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.error, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Sets LightStatus to 1. When the advanced quote API exists, it also sends
		/// "Service.StatusInfo,TradeErrorList|group:InventorID" through SetCustomGreeksSetting,
		/// with the group looked up from SelectBrokerID.
		/// </summary>
		private void btn_back_Click(object sender, RoutedEventArgs e)
		{
			Button btn = sender as Button;
			if (btn != null && btn.Tag != null)
			{
				ConnectionData data = btn.Tag as ConnectionData;
				if (data != null)
				{
					data.LightStatus = 1;

					if (MainContent.QuoteAdvAPI != null)
					{
						string brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(data.SelectBrokerID);
						string strSettings = "Service.StatusInfo,TradeErrorList|" + brokerGroup + ":" +
						                     data.InventorID;
						MainContent.QuoteAdvAPI.SetCustomGreeksSetting(strSettings);
						Func.SystemLogger(Define.LogStatus.debug, this, "[btn_back_Click] QuoteAdvAPI SetCustomGreeksSetting " + strSettings);
					}
				}
			}
		}

		/// <summary>
		/// Disables the cancel button. When auto login is on, it turns it off for SelectBrokerID as
		/// given, without a BrokerID fallback. It also records 0 in
		/// TradeAccount.dict_brokerGroupAcc_autoLogin under "group-InventorID".
		/// </summary>
		private void btn_cancel_Click(object sender, RoutedEventArgs e)
		{
			Button btn = sender as Button;
			if (btn != null && btn.Tag != null)
			{
				ConnectionData data = btn.Tag as ConnectionData;
				if (data != null)
				{
					data.EnableCancel = false;

					//取消自動重連
					if (data.AutoLogin == 1 && MainContent.TradeAccountAPI != null)
					{
						MainContent.TradeAccountAPI.SetAutoLogin(data.SelectBrokerID, data.InventorID, 0);
						if (Common.IsTW)
						{
							Func.SystemLogger(Define.LogStatus.debug, this, $"[btn_cancel_Click] 取消連線按鈕 取消自動重連 SetAutoLogin BrokerID={data.SelectBrokerID} InventorID={Util.MaskID(data.InventorID)} AutoLogin={0}");
						}
						else
						{
							Func.SystemLogger(Define.LogStatus.debug, this, $"[btn_cancel_Click] 取消連線按鈕 取消自動重連 SetAutoLogin BrokerID={data.SelectBrokerID} InventorID={data.InventorID} AutoLogin={0}");
						}

						string brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(data.SelectBrokerID);
						TradeAccount.dict_brokerGroupAcc_autoLogin[brokerGroup + "-" + data.InventorID] = 0;
					}
				}
			}
		}
        #endregion
    }
}
