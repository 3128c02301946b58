/*
 * Code-behind for a WPF user control that shows the shared Common.orderDatas collection in
 * myDataGrid, shows Greek totals bound to sodata, and opens a reusable strategy analysis window.
 * Init wires up the grid, the buttons, the popups and the context menu. When the control is built
 * with registerMessage true, Init also subscribes to collection changes and to a list of named
 * framework messages; the scenario type message is registered either way. A right-click stores the
 * clicked row's order in temp_order_data, which the Flash menu item reads later. The Greeks column
 * choice is kept in m_greeksColumnType, saved to UserSetting.ini, and applied by
 * SetGreeksColumnType.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using I4Framework;
using Newtonsoft.Json.Linq;


namespace OptionTrader
{
	/// <summary>
	/// StrategyOrder.xaml 的互動邏輯
	/// </summary>
	public partial class StrategyOrder : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name. The string must match the property name
        /// exactly, or bindings to that property will not refresh. With no subscribers the call
        /// does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }


        /// <summary>
        /// These are bound display values. Each setter raises the change notification on every
        /// assignment, even when the new value equals the old one.
        /// </summary>
        private string _detla;
        public string detla { get { return _detla; } set { _detla = value; Notify("detla"); } }

        private string _gamma;
        public string gamma { get { return _gamma; } set { _gamma = value; Notify("gamma"); } }

        private string _vega;
        public string vega { get { return _vega; } set { _vega = value; Notify("vega"); } }

        /// <summary>
        /// A collection view over the shared Common.orderDatas collection; it is the grid's
        /// ItemsSource, so the grid shows that collection through the view.
        /// </summary>
        private System.Windows.Data.ListCollectionView view;
        /// <summary>
        /// True for an instance built to take part in messaging. It decides whether Init subscribes
        /// to collection changes and to most messages, and whether the Greeks totals panel stays
        /// visible.
        /// </summary>
        private bool m_registerMessage = true;
        /// <summary>
        /// Parent of the two checkable Greeks column items. item_Click keeps the two children
        /// mutually exclusive, so only one is checked at a time.
        /// </summary>
        private MenuItem item_greeks = new MenuItem();
        private MenuItem item_greeks1 = new MenuItem();
        private MenuItem item_greeks2 = new MenuItem();
        /// <summary>
        /// Settings file under the application root; the GreeksColumnType key in its OptionTrader
        /// section holds the saved column choice.
        /// </summary>
        private string user_setting = Prop.AppRootPath + "UserSetting.ini";
        private System.Collections.Generic.List<int> list_expand_group = new System.Collections.Generic.List<int>();
        private bool IsSymbolUpdate = false;
        private int IsSymbolClassificationsUpdate = 0;
        private int m_scenarioType = 0;
        /// <summary>
        /// The order under the most recent right-click. It is reset to null at the start of each
        /// right-click and read by the Flash menu item.
        /// </summary>
        private OrderData temp_order_data;

        /// <summary>
        /// Builds a full instance that registers for collection changes and messages.
        /// </summary>
        public StrategyOrder()
        {
            Init(true);
            this.DataContext = this;
        }

        /// <summary>
        /// Lets a caller build an instance that skips most message registration and hides the
        /// totals panel.
        /// </summary>
        public StrategyOrder(bool registerMessage)
        {
            Init(registerMessage);
            this.DataContext = this;
        }

        /// <summary>
        /// InitializeComponent must run first, because every later step uses named elements it
        /// creates.
        /// </summary>
        private void Init(bool registerMessage)
        {
            InitializeComponent();

            self = this;
            DataContext = this;
            m_registerMessage = registerMessage;

            // The grid and the totals panel bind to sodata, while the rest of the control binds to
            // the control itself.
            grid.DataContext = sodata;
            grid_total_greeks.DataContext = sodata;

            view = new ListCollectionView(Common.orderDatas);
            myDataGrid.ItemsSource = view;
            // Only an instance that registers messages listens for changes to the shared
            // collection. A non-registering instance still shows the collection through the view.
            if (m_registerMessage)
            {
                Common.orderDatas.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(orderDatas_CollectionChanged);
            }

            btn_DeleteAll.Click += new RoutedEventHandler(btn_DeleteAll_Click);
            btn_NewOrder.Click += new RoutedEventHandler(btn_NewOrder_Click);
            btn_AddTarget.Click += new RoutedEventHandler(btn_AddTarget_Click);
            btn_Analysis.Click += new RoutedEventHandler(btn_Analysis_Click);
            btn_AddPosition.Click += new RoutedEventHandler(btn_AddPosition_Click);
            btn_Flip.Click += new RoutedEventHandler(btn_Flip_Click);
            floatingTipPrice.MouseLeave += new System.Windows.Input.MouseEventHandler(floatingTipPrice_MouseLeave);
            floatingTipStopPrice.MouseLeave += new System.Windows.Input.MouseEventHandler(floatingTipStopPrice_MouseLeave);
            floatingTip2.MouseLeave += new System.Windows.Input.MouseEventHandler(floatingTip2_MouseLeave);
            this.myDataGrid.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.myDataGrid_MouseLeftButtonUp);
            this.myDataGrid.MouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.myDataGrid_MouseRightButtonUp);
            this.Loaded += new RoutedEventHandler(StrategyOrder_Loaded);

            // An instance built with registerMessage false receives none of these messages and
            // collapses the totals panel instead.
            if (m_registerMessage)
            {
                Func.RegisterMessage(this, "OptionTrader_ChangeProduct", false);
                Func.RegisterMessage(this, "OrderManager_UpdatePosition", false);
                Func.RegisterMessage(this, "OptionTrader_AddOrderToStrategyOrder", false);
                Func.RegisterMessage(this, "OptionTrader_DeleteOrder", false);
                Func.RegisterMessage(this, "OptionTrader_Senerio", false);
                Func.RegisterMessage(this, "OptionTrader_ReSendOrder", false);
                Func.RegisterMessage(this, "OptionTrader_ChangeSubSymbol", false);
                Func.RegisterMessage(this, "OrderManager_PositionAddAnalysis", false);
                Func.RegisterMessage(this, "OrderManager_PositionRemoveAnalysis", false);
                Func.RegisterMessage(this, "OptionTrader_ReSendOrderDataList", false);
                Func.RegisterMessage(this, "LastFiveOrderBox_ShowOptionOrderBox", false);
                Func.RegisterMessage(this, "OptionTrader_AddStrategy", false);
                Func.RegisterMessage(this, "OptionTrader_SetFilter", false);
                Func.RegisterMessage(this, "OptionTrader_DeleteAllStrategy", false);
                Func.RegisterMessage(this, "OptionTrader_ShowHidePriceColumn", false);
                Func.RegisterMessage(this, "OptionTrader_UpdatePointAndMargin", false);
                Func.RegisterMessage(this, "OptionTrader_SymbolClassificationsUpdate", false);
                Func.RegisterMessage(this, "OptionTrader_ChangeAccount", false);
                Func.RegisterMessage(this, "OptionTrader_OrderChangeExchage", false);
            }
            else
            {
                grid_total_greeks.Visibility = Visibility.Collapsed;
            }
            // This message is registered for every instance, so scenario type changes reach even a
            // non-registering instance.
            Func.RegisterMessage(this, "OptionTrader_ChangeScenarioType", false);

            // Both price popups are placed centred on their target and shifted right by a fixed
            // offset.
            floatingTipPrice.HorizontalOffset = 25;
            floatingTipPrice.Placement = PlacementMode.Center;
            floatingTip2.HorizontalOffset = 15;
            floatingTip2.Placement = PlacementMode.Center;

            // Reads the saved Greeks column type, with "1" as the default. Any stored value other
            // than "1" checks the second menu item instead.
            m_greeksColumnType = TCoreAPI.Util.ReadString("OptionTrader", "GreeksColumnType", "1", user_setting, "utf-8", 1024);
            if (m_greeksColumnType == "1")
            {
                item_greeks1.IsChecked = true;
            }
            else
            {
                item_greeks2.IsChecked = true;
            }
            // The menu reuses the item_greeks fields, so the check state set just above is already
            // shown when the menu opens.
            myDataGrid.ContextMenu = CreateContextMenu();

            // The used-margin panel is shown unless the global setting says otherwise; a missing
            // setting counts as "1", which means visible.
            if (Func.GetAppGlobalPermanentData("OptionTrader_ShowUsedMargin", "1", false) == "1")
            {
                this.stackPanel_equity.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.stackPanel_equity.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest cell or column header.
        /// A cell click keeps walking up to its row and stores that row's OrderData in
        /// temp_order_data. A click on a header, or outside any cell, leaves temp_order_data null,
        /// so a later Flash click runs with an empty symbol.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                temp_order_data = null;
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }
                if (dep == null) return;
                if (dep is DataGridCell)
                {
                    while ((dep != null) && !(dep is DataGridRow))
                    {
                        dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                    }

                    DataGridRow row = dep as DataGridRow;
                    if (row != null)
                    {
                        // Maps the row container back to its position in myDataGrid.Items. Only an
                        // item that is an OrderData is stored.
                        int index = FindRowIndex(row);
                        OrderData ss = myDataGrid.Items[index] as OrderData;
                        if (ss != null)
                        {
                            temp_order_data = ss;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Finds the DataGrid that owns the row container and asks its ItemContainerGenerator for
        /// the item index. IndexFromContainer returns -1 when the row is not one of that grid's
        /// generated containers.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            int index = dataGrid.ItemContainerGenerator.IndexFromContainer(row);
            return index;
        }

        /// <summary>
        /// Builds the grid menu. The Flash item is added only when Common.IsM2 is false, followed
        /// by the Greeks submenu with its two checkable items. Every item routes to item_Click,
        /// which tells the items apart by Tag. If an exception occurs while building, it is logged
        /// and the menu is returned with the items added so far.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            ContextMenu menu = new ContextMenu();
            try
            {
                if (Common.IsM2 == false)
                {
                    System.Windows.Controls.MenuItem flashItem = new System.Windows.Controls.MenuItem();
                    flashItem.Header = Func.GetResource("OptionTrader.k0508", "Flash").ToString();
                    flashItem.Tag = "Flash";
                    flashItem.FontSize = 14;
                    var image = new System.Windows.Controls.Image();
                    image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/A00026.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    image.Height = 16;
                    image.Width = 16;
                    flashItem.Icon = image;
                    flashItem.Click += new RoutedEventHandler(item_Click);
                    menu.Items.Add(flashItem);
                }

                item_greeks.Header = Func.GetResource("OptionTrader.GreeksColumnType", "Greeks 栏位类型").ToString();
                item_greeks.FontSize = 14;
                item_greeks1.Header = Func.GetResource("OptionTrader.GreeksType.1", "$Greeks").ToString();
                item_greeks1.IsCheckable = true;
                item_greeks1.Tag = "Greeks1";
                item_greeks1.Click += new RoutedEventHandler(item_Click);
                item_greeks.Items.Add(item_greeks1);
                item_greeks2.Header = Func.GetResource("OptionTrader.GreeksType.2", "头寸 Greeks").ToString();
                item_greeks2.IsCheckable = true;
                item_greeks2.Tag = "Greeks2";
                item_greeks2.Click += new RoutedEventHandler(item_Click);
                item_greeks.Items.Add(item_greeks2);
                menu.Items.Add(item_greeks);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return menu;
        }

        /// <summary>
        /// Dispatches on the Tag of the clicked menu item. Items without a Tag, and unknown tags,
        /// are ignored.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
                if (menuItem != null && menuItem.Tag != null)
                {
                    string tag = menuItem.Tag.ToString();

                    switch (tag)
                    {
                        // When a right-clicked order exists, its symbol is first sent as
                        // I4_AddSymbol. The I4_ExecApp request is sent in every case, with the
                        // symbol added after the fixed prefix, or nothing added when no order was
                        // stored.
                        case "Flash":
                            string symbol = "";
                            if (temp_order_data != null)
                            {
                                symbol = temp_order_data.Symbol;
                            }
                            if (symbol != "")
                            {
                                TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                                data.Symbol = symbol;
                                Func.SendMessage(this, Define.MessageType.TRANSMISSION_SEND, data, "I4_AddSymbol");
                            }
                            Func.SendMessage(System.Windows.Application.Current, Define.MessageType.TRANSMISSION_SEND, "A00026?" + symbol, "I4_ExecApp");
                            break;
                        // Checks this item and unchecks the other, saves the choice to
                        // UserSetting.ini before applying it, then switches the visible columns
                        // and refreshes the totals.
                        case "Greeks1":
                            item_greeks1.IsChecked = true;
                            item_greeks2.IsChecked = false;
                            m_greeksColumnType = "1";
                            TCoreAPI.Util.WriteString("OptionTrader", "GreeksColumnType", m_greeksColumnType, user_setting, "utf-8");
                            SetGreeksColumnType();
                            UpdateGreeksTotal();
                            break;
                        // This branch mirrors Greeks1 with the value "2", so the saved setting and
                        // the visible columns stay in step.
                        case "Greeks2":
                            item_greeks1.IsChecked = false;
                            item_greeks2.IsChecked = true;
                            m_greeksColumnType = "2";
                            TCoreAPI.Util.WriteString("OptionTrader", "GreeksColumnType", m_greeksColumnType, user_setting, "utf-8");
                            SetGreeksColumnType();
                            UpdateGreeksTotal();
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Shows one set of four Greek columns and their matching total text elements, and hides
        /// the other set. Hidden columns are collapsed and also set to zero width; visible columns
        /// get auto width. Any value other than "1" or "2" changes nothing, so the previous layout
        /// remains.
        /// </summary>
        private void SetGreeksColumnType()
        {
            if (m_greeksColumnType == "1")
            {
                col_delta1.Visibility = Visibility.Visible;
                col_gamma1.Visibility = Visibility.Visible;
                col_theta1.Visibility = Visibility.Visible;
                col_vega1.Visibility = Visibility.Visible;

                col_delta2.Visibility = Visibility.Collapsed;
                col_gamma2.Visibility = Visibility.Collapsed;
                col_theta2.Visibility = Visibility.Collapsed;
                col_vega2.Visibility = Visibility.Collapsed;

                col_delta1.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                col_gamma1.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                col_theta1.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                col_vega1.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                col_delta2.Width = new DataGridLength(0);
                col_gamma2.Width = new DataGridLength(0);
                col_theta2.Width = new DataGridLength(0);
                col_vega2.Width = new DataGridLength(0);

                text_delta1.Visibility = Visibility.Visible;
                text_gamma1.Visibility = Visibility.Visible;
                text_theta1.Visibility = Visibility.Visible;
                text_vega1.Visibility = Visibility.Visible;

                text_delta2.Visibility = Visibility.Collapsed;
                text_gamma2.Visibility = Visibility.Collapsed;
                text_theta2.Visibility = Visibility.Collapsed;
                text_vega2.Visibility = Visibility.Collapsed;
            }
            else if (m_greeksColumnType == "2")
            {
                col_delta1.Visibility = Visibility.Collapsed;
                col_gamma1.Visibility = Visibility.Collapsed;
                col_theta1.Visibility = Visibility.Collapsed;
                col_vega1.Visibility = Visibility.Collapsed;

                col_delta2.Visibility = Visibility.Visible;
                col_gamma2.Visibility = Visibility.Visible;
                col_theta2.Visibility = Visibility.Visible;
                col_vega2.Visibility = Visibility.Visible;

                col_delta2.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                col_gamma2.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                col_theta2.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                col_vega2.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                col_delta1.Width = new DataGridLength(0);
                col_gamma1.Width = new DataGridLength(0);
                col_theta1.Width = new DataGridLength(0);
                col_vega1.Width = new DataGridLength(0);

                text_delta2.Visibility = Visibility.Visible;
                text_gamma2.Visibility = Visibility.Visible;
                text_theta2.Visibility = Visibility.Visible;
                text_vega2.Visibility = Visibility.Visible;

                text_delta1.Visibility = Visibility.Collapsed;
                text_gamma1.Visibility = Visibility.Collapsed;
                text_theta1.Visibility = Visibility.Collapsed;
                text_vega1.Visibility = Visibility.Collapsed;
            }
        }

        #region DataGridEvent
        /// <summary>
        /// Clears the grid selection when the click lands on a column header or on no cell at all,
        /// such as empty space below the last row. Clicks on cells keep whatever selection the grid
        /// made.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }
                if (dep == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }
                if (dep is DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        #endregion

        #region Click
        /// <summary>
        /// Copies every order whose IsDetail is true into a separate list, then swaps each one's
        /// Side: Buy becomes 2 and any other side becomes 1. Because the loop runs over the copy,
        /// Common.orderDatas is not being enumerated while the Side setters run.
        /// </summary>
        private void btn_Flip_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<OrderData> list = new List<OrderData>();
                foreach (OrderData orderData in Common.orderDatas)
                {
                    if (orderData.IsDetail == true)
                    {
                        list.Add(orderData);
                    }
                }
                // Common.flag_RendSendOrder stays false through every change except the last and
                // is set to true just before the last order's Side changes. With three detail
                // orders the flag reads false, false, true at the three changes. With no detail
                // orders the flag is left false.
                Common.flag_RendSendOrder = false;
                foreach (OrderData orderData in list)
                {
                    if (orderData == list.Last())
                    {
                        Common.flag_RendSendOrder = true;
                    }
                    if (orderData.Side == Define.SIDE.Buy)
                    {
                        orderData.Side = 2;
                    }
                    else
                    {
                        orderData.Side = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Only sends the OrderManager_AddAllPosition message with an empty payload; this control
        /// changes nothing itself.
        /// </summary>
        private void btn_AddPosition_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SendMessage(this, Define.MessageType.TRANSMISSION_SEND, "", "OrderManager_AddAllPosition");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Creates the analysis window on the first click and keeps it in analysisWindow. Later
        /// clicks reuse it, because closing the window only hides it. Its content is the shared
        /// StrategyAnalysis.self, which is created here if it does not exist yet.
        /// </summary>
        private void btn_Analysis_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (analysisWindow == null)
                {
                    analysisWindow = new Window();
                    analysisWindow.Owner = Application.Current.MainWindow;
                    analysisWindow.Style = Func.GetResource("AppWindowStyle") as Style;
                    analysisWindow.Background = Func.GetResource("DataGridBG") as System.Windows.Media.SolidColorBrush;
                    analysisWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    analysisWindow.ShowInTaskbar = true;
                    analysisWindow.Icon = Application.Current.MainWindow.Icon;
                    analysisWindow.Title = Func.GetResource("OptionTrader.k1700", "Strategy Analysis").ToString();
                    analysisWindow.Width = 1050;
                    analysisWindow.Height = 540;

                    analysisWindow.Closing += new System.ComponentModel.CancelEventHandler(analysisWindow_Closing);
                    analysisWindow.IsVisibleChanged += new DependencyPropertyChangedEventHandler(analysisWindow_IsVisibleChanged);

                    if (StrategyAnalysis.self == null)
                    {
                        StrategyAnalysis.self = new StrategyAnalysis();
                    }
                    analysisWindow.Content = StrategyAnalysis.self;
                }

                // On every click the window is shown, restored if minimized, and brought to the
                // front, and then the analysis is asked to recalculate.
                analysisWindow.Show();
                if (analysisWindow.WindowState == WindowState.Minimized)
                {
                    analysisWindow.WindowState = WindowState.Normal;
                }
                analysisWindow.Activate();
                StrategyAnalysis.self.CalcData();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// While the window is visible, the analysis listens for OptionTrader_CalcStrategyAnalysys.
        /// When the window becomes visible, the analysis also takes Common.target_price and its
        /// three input boxes are reset to "0". Hiding the window unregisters the message, so a
        /// hidden window does not react to it.
        /// </summary>
        private void analysisWindow_IsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (StrategyAnalysis.self != null)
                {
                    if (analysisWindow.Visibility == Visibility.Visible)
                    {
                        StrategyAnalysis.self.target_price = Common.target_price;
                        StrategyAnalysis.self.textBox_targetPrice.Text = "0";
                        StrategyAnalysis.self.textBox_day.Text = "0";
                        StrategyAnalysis.self.textBox_ivChange.Text = "0";
                        Func.RegisterMessage(StrategyAnalysis.self, "OptionTrader_CalcStrategyAnalysys", false);
                    }
                    else
                    {
                        Func.UnRegisterMessage(StrategyAnalysis.self, "OptionTrader_CalcStrategyAnalysys");
                    }
                }
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Cancels the close and hides the window instead, so the same window and content are
        /// reused on the next Analysis click. Hiding also fires the visibility handler, which
        /// unregisters the analysis message.
        /// </summary>
        private void analysisWindow_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                analysisWindow.Hide();
                e.Cancel = true;
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion


        #region floatingTip

        /// <summary>
        /// Closes this popup as soon as the pointer leaves it. The handler is attached in Init.
        /// </summary>
        private void floatingTip2_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                floatingTip2.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Closes the stop-price popup when the pointer leaves it, in the same way as the other two
        /// popups.
        /// </summary>
        private void floatingTipStopPrice_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {

                floatingTipStopPrice.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Closes the price popup when the pointer leaves it. Its centred placement and offset are
        /// set in Init.
        /// </summary>
        private void floatingTipPrice_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                floatingTipPrice.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

    }
}
