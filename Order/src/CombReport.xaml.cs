/*
 * Shows the shared Common.combReportDatas collection in a DataGrid through a ListCollectionView
 * whose filter keeps rows by the account group and product type selected in ToggleButtons, plus an
 * optional symbol list. The control subscribes to framework messages in its constructor, and
 * OnFrameworkMessageEx dispatches on the group name to refresh the view, rebuild the filter,
 * resize the grid or finish a reload. A reload click shows a loading overlay, sends a reload
 * command and arms a ten-second one-shot timer. The reply messages or the timeout callback dispose
 * that shared timer and hide the overlay; on timeout the reports are also reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Media;
using I4Framework;
using static I4Framework.Define;
using TCoreAPI;
using System.Drawing.Imaging;
using System.Threading;
using static Order.ToggleButtons;

namespace Order
{
    public partial class CombReport : UserControl
    {
        /// <summary>
        /// Lets the Loaded handler build the initial filter just once, even though Loaded can be
        /// raised again whenever the control re-enters the visual tree.
        /// </summary>
        bool isFirstLoad = true;
        private ListCollectionView view = null;      // 建立view  
        /// <summary>
        /// Non-null only while a reload is pending; it is created by the reload click and disposed
        /// by the OK or Error reply or by ReloadTimeOut, so it also blocks a second reload request.
        /// </summary>
        private System.Threading.Timer reloadTimer = null;
        public CombReport()
        {
            InitializeComponent();

            Common.SetRenderModeSoftwareOnly(this);

            this.Loaded += CombReport_Loaded;
            // The group names registered here are the exact strings compared in
            // OnFrameworkMessageEx; a message registered here but not matched there is silently
            // ignored.
            Func.RegisterMessage(this, "OrderManager_SizeChange", false);
            Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            Func.RegisterMessage(this, "OrderManager_RefreshCombReportData", false);
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate", false);
            Func.RegisterMessage(this, "OrderManager_SetFilter", false);
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_CombReportScrollIntoView", false);
            Func.RegisterMessage(this, "OrderManager_ReQueryOrder_OK", false);
            Func.RegisterMessage(this, "OrderManager_ReQueryOrder_Error", false);

            // These fallbacks are needed because a failed TryParse writes 0 into the out variable;
            // for example "abc" becomes 0, which the checks below turn back into 14 and 30.
            int fontsize = 14;
            int rowheight = 30;
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out fontsize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out rowheight);
            // Zero or negative settings would make rows invisible or the font invalid, so both
            // fall back to the defaults.
            if (fontsize <= 0)
            {
                fontsize = 14;
            }
            if (rowheight <= 0)
            {
                rowheight = 30;
            }
            myDataGrid.FontSize = fontsize;
            myDataGrid.MinRowHeight = rowheight;

            // 設定檢視來源為 CollectionView  
            view = new ListCollectionView(Common.combReportDatas);
            // 將 view 指派給 dataGrid 的 dataContext  
            myDataGrid.ItemsSource = view;
            // The context menu carries the single column-setting entry built by CreateContentMenu.
            myDataGrid.ContextMenu = CreateContentMenu();
            // The column is found by comparing its header text with the localized resource, so it
            // is only revealed if the XAML header uses that same resource string.
            string EnableCombReportFilledID = Func.GetAppGlobalPermanentData("EnableCombReportFilledID", "0", false);
            if (EnableCombReportFilledID == "1")
            {
                foreach (DataGridColumn DGC in myDataGrid.Columns)  ///此部分將所有Columns抓出來
                {
                    DataGridTextColumn CombColumn = DGC as DataGridTextColumn;
                    if (CombColumn != null)
                    {
                        if (CombColumn.Header.ToString() == Func.GetResource("CombReport.k12", "组合编号").ToString())
                        {
                            CombColumn.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            // In the dark theme the loading overlay takes the main page background brush so it
            // blends with the surrounding page.
            if (Common.AppExtendedResources == "Dark")
            {
                SolidColorBrush bgBrush = Func.GetResource("MainPageBG", null) as SolidColorBrush;
                border_loading.Background = bgBrush;
            }
        }

        /// <summary>
        /// Shows the parent tab and, on the first load only, applies the filter from the
        /// TargetSymbolList property before refreshing the view.
        /// </summary>
        private void CombReport_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the feature flag is not "1" the handler returns before setting any filter
                // or refreshing, so the tab keeps whatever visibility the XAML gave it.
                string EnableCombReport = Func.GetAppGlobalPermanentData("EnableCombReport", "0", false);
                if (EnableCombReport == "1")
                {
                    if (this.Parent != null)
                    {
                        TabItem tabItem = this.Parent as TabItem;
                        if (tabItem != null)
                        {
                            tabItem.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    return;
                }
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    // An empty list means no symbol restriction; otherwise a comma-separated value
                    // such as "A.B.C,D.E.F" becomes the two entries "A.B.C" and "D.E.F".
                    string TargetSymbolList = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (TargetSymbolList == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        var list_symbol = TargetSymbolList.Split(',').ToList();
                        SetFilter(list_symbol);
                    }
                }
                if (view != null)
                {
                    view.Refresh();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOGERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Receives every registered framework message and handles it according to the group name;
        /// each branch returns, so at most one branch runs per message, and any exception is logged
        /// rather than thrown.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // A successful re-query ends the pending reload: the overlay is hidden and the
                // timeout timer is dropped so ReloadTimeOut will not fire.
                if (Group.ToString() == "OrderManager_ReQueryOrder_OK")
                {
                    border_loading.Visibility = Visibility.Hidden;
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    return;
                }
                // A failed re-query also cancels the timeout; the error text is upper-cased and
                // stripped of "ERROR:" before being shown, so "error:-300;X" becomes "-300;X".
                if (Group.ToString() == "OrderManager_ReQueryOrder_Error")
                {
                    //查詢失敗
                    border_loading.Visibility = Visibility.Hidden;
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    if (MsgData != null)
                    {
                        string ErrorMessage = MsgData.ToString().ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(ErrorMessage);
                    }
                    return;
                }
                // When a group is selected, only refreshes tagged with that group ID reach the
                // view; with no group selected every refresh is applied. Refresh re-runs the
                // filter, so it also picks up the current group and product type.
                if (Group.ToString() == "OrderManager_RefreshData" || Group.ToString() == "OrderManager_RefreshCombReportData")
                {
                    if (ToggleButtons.groupID != "")
                    {
                        if (MsgData == null || MsgData.ToString() == "")
                        {
                            return;
                        }
                        string msgstr = MsgData.ToString();
                        if (msgstr != ToggleButtons.groupID)
                        {
                            return;
                        }
                    }
                    if (view != null)
                    {
                        view.Refresh();
                    }
                    return;
                }
                // Re-reads the product name of every row in Common.lockReportDatas from the symbol
                // lookup.
                if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate")
                {
                    foreach (LockReportData lockreportdata in Common.lockReportDatas)
                    {
                        lockreportdata.ProductName = TCoreAPI.Util.GetSymbolName(lockreportdata.Symbol);
                    }
                    return;
                }
                // Replaces the view filter with one built from the new symbol list; an empty
                // string clears the symbol restriction.
                if (Group.ToString() == "OrderManager_SetFilter")
                {
                    string TargetSymbolList = MsgData.ToString();
                    if (TargetSymbolList == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        var list_symbol = TargetSymbolList.Split(',').ToList();
                        SetFilter(list_symbol);
                    }
                    return;
                }
                if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // MsgData is expected as "font|rowheight", for example "16|32" gives a font
                    // size of 16 and a minimum row height of 32.
                    string[] sizes = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(sizes[0]);
                    myDataGrid.MinRowHeight = Convert.ToInt32(sizes[1]);
                    // Deferred to ApplicationIdle so the new font has been laid out before the
                    // columns are measured again.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate ()
                    {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                // Setting a width of 0 and then Auto makes each column recompute
                                // its auto width for the new font instead of keeping the width it
                                // had before.
                                myDataGrid.Columns[i].Width = new DataGridLength(0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.LOGERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                    return;
                }
                // Enables or disables only the reload button, following the framework's
                // trade-button state.
                if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    btn_reload.IsEnabled = true;
                    return;
                }
                if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    btn_reload.IsEnabled = false;
                    return;
                }
                if (Group.ToString() == "OrderManager_CombReportScrollIntoView")
                {
                    // Only a CombReportData payload scrolls the grid; any other payload is
                    // ignored.
                    if (MsgData is CombReportData combReportData)
                    {
                        myDataGrid.ScrollIntoView(combReportData);
                        return;
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOGERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #region ShowQueryFaileMessageWindow - 查詢錯誤訊息視窗
        /// <summary>
        /// Maps the error prefix to a dialog message ID, puts the account after ';' in front of the
        /// dialog text, and finally hides the overlay. It runs through the Dispatcher because the
        /// error message may arrive off the UI thread.
        /// </summary>
        void ShowQueryFaileMessageWindow(string msg_type)
        {
            Func.SystemLogger(LogStatus.LOGTRACE, this, "[ShowQueryFaileMessageWindow] msg_type=" + msg_type);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                try
                {
                    // Stays -1 for any prefix not listed below, in which case no dialog is shown
                    // but the overlay is still hidden.
                    int dialogMessageIdType = -1;
                    if (msg_type.StartsWith("-300") == true)
                    {
                        dialogMessageIdType = 14;
                    }
                    else if (msg_type.StartsWith("-400") == true)
                    {
                        dialogMessageIdType = 15;
                    }
                    else if (msg_type.StartsWith("0") == true)
                    {
                        dialogMessageIdType = 16;
                    }
                    else if (msg_type.StartsWith("-500") == true)
                    {
                        dialogMessageIdType = 17;
                    }

                    string AccountInfo = "";
                    // For "-300;B1-123" this yields dialog 14 and AccountInfo "B1-123"; without a
                    // ';' the account prefix is left out.
                    string[] msg_type_info = msg_type.Split(';');
                    if (msg_type_info.Length > 1)
                    {
                        AccountInfo = msg_type_info[1];
                    }

                    if (dialogMessageIdType > 0)
                    {
                        DialogWindow dialogWindow = new DialogWindow(dialogMessageIdType, true, "", "");
                        dialogWindow.Owner = System.Windows.Application.Current.MainWindow;
                        if (AccountInfo != "")
                        {
                            string broker_id = "";
                            string acc = "";
                            // Requires '-' after the first character: "B1-123" splits into broker
                            // "B1" and account "123", while "-123" is prepended unchanged.
                            if (AccountInfo.IndexOf('-') > 0)
                            {
                                int pos = AccountInfo.IndexOf('-');
                                broker_id = AccountInfo.Substring(0, pos);
                                acc = AccountInfo.Substring(pos + 1);
                                // A known broker ID is replaced by its display name from
                                // dict_broker_id_name; an unknown one keeps the raw text.
                                if (Common.dict_broker_id_name.ContainsKey(broker_id))
                                {
                                    broker_id = Common.dict_broker_id_name[broker_id];
                                    dialogWindow.text1.Text = broker_id + "-" + acc + " " + dialogWindow.text1.Text;
                                }
                                else
                                {
                                    dialogWindow.text1.Text = AccountInfo + " " + dialogWindow.text1.Text;
                                }
                            }
                            else
                            {
                                dialogWindow.text1.Text = AccountInfo + " " + dialogWindow.text1.Text;
                            }
                        }
                        // ShowDialog blocks this dispatched callback until the user closes the
                        // dialog, so the overlay is hidden only afterwards.
                        dialogWindow.ShowDialog();
                    }
                    border_loading.Visibility = Visibility.Hidden;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.LOGERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        #endregion
        /// <summary>
        /// Installs the view filter on the UI thread. The lambda keeps list_symbol as it was
        /// passed, but reads ToggleButtons.groupID and productType each time it runs, so a later
        /// view.Refresh applies the current selection.
        /// </summary>
        private void SetFilter(List<string> list_symbol = null)
        {
            if (view != null)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    try
                    {
                        view.Filter = item =>
                        {
                            CombReportData CombReportData = item as CombReportData;
                            if (CombReportData != null)
                            {
                                // A row is shown only if the selected group exists and lists the
                                // row's "BrokerID-Account" key; otherwise it is hidden whatever
                                // the product type.
                                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                                {
                                    if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(CombReportData.BrokerID + "-" + CombReportData.Account))
                                    {
                                        bool show = true;
                                        // Product type 0 shows every account-matched row; types 1
                                        // and 2 keep symbols containing "TC.S." or "TC.F."
                                        // respectively.
                                        if (ToggleButtons.productType == 0)
                                        {
                                            return show;
                                        }
                                        if (ToggleButtons.productType == 1 && CombReportData.Symbol.Contains("TC.S."))
                                        {
                                            return show;
                                        }
                                        if (ToggleButtons.productType == 2 && CombReportData.Symbol.Contains("TC.F."))
                                        {
                                            return show;
                                        }
                                        // Without a symbol list, type 3 keeps rows containing
                                        // "TC.O." or "TC.F."; types 4 and above then match
                                        // nothing.
                                        if (list_symbol == null || list_symbol.Count == 0)
                                        {
                                            if (ToggleButtons.productType == 3 && (CombReportData.Symbol.Contains("TC.O.") || CombReportData.Symbol.Contains("TC.F.")))
                                            {
                                                return show;
                                            }
                                        }
                                        else
                                        {
                                            // A symbol with fewer than four dot-separated parts
                                            // cannot match the list and is hidden.
                                            var Symbol_part = CombReportData.Symbol.Split('.');
                                            if (Symbol_part.Length >= 4)
                                            {
                                                // For "A.B.C.D.E", Symbol is "A.B.C.D" and
                                                // BaseSymbol is "A.B.C", so a list entry can match
                                                // either the four-part or the three-part prefix.
                                                string Symbol = string.Format("{0}.{1}.{2}.{3}", Symbol_part[0], Symbol_part[1], Symbol_part[2], Symbol_part[3]);
                                                string BaseSymbol = string.Format("{0}.{1}.{2}", Symbol_part[0], Symbol_part[1], Symbol_part[2]);
                                                // With a symbol list, type 3 keeps every "TC.O." row
                                                // plus the listed symbols, while type 4 keeps only
                                                // the listed symbols.
                                                if (ToggleButtons.productType == 3)
                                                {
                                                    if (CombReportData.Symbol.Contains("TC.O.") || list_symbol.Contains(Symbol) || list_symbol.Contains(BaseSymbol))
                                                    {
                                                        return show;
                                                    }
                                                }
                                                else if (ToggleButtons.productType == 4)
                                                {
                                                    if (list_symbol.Contains(Symbol) || list_symbol.Contains(BaseSymbol))
                                                    {
                                                        return show;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                            // Any account-matched row not accepted by a product-type rule above
                            // ends up here and is hidden.
                            return false;
                        };
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.LOGERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }

    #region ContextMenu
        /// <summary>
        /// Builds the grid's context menu with one "Column Setting" item; if building the icon
        /// throws, the exception is logged and the menu is returned as built so far, which may be
        /// empty.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu menu = new ContextMenu();
            try
            {
                MenuItem subItem = new MenuItem();
                subItem.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                // Tag 2 is the value subitem_Click checks to open the column settings.
                subItem.Tag = 2;
                subItem.FontSize = 14;
                subItem.Click += new RoutedEventHandler(subitem_Click);
                Image image_close = new Image();
                image_close.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", ImageFormat.Png, true);
                image_close.Height = 16;
                image_close.Width = 16;
                subItem.Icon = image_close;
                menu.Items.Add(subItem);
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.LOGERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
            return menu;
        }
        /// <summary>
        /// Opens the column settings when the clicked item carries Tag 2; any other tag does
        /// nothing.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                int itemtag = int.Parse(item.Tag.ToString());
                if (itemtag == 2)
                {
                    Point itemPoint = Mouse.GetPosition(item);
                    Point screenPoint = item.PointToScreen(itemPoint);
                    ShowSettingWindow(screenPoint);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOGERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Opens ColumnSettingWindow for this grid as a modal dialog.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow columnSetting = new ColumnSettingWindow(this);
                columnSetting.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                columnSetting.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOGERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        
        #region Btn_reload
        /// <summary>
        /// Shows the loading overlay and, unless a reload is already pending, arms the timeout and
        /// asks the framework to reload the report data.
        /// </summary>
        private void Btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //重新查詢
                border_loading.Visibility = Visibility.Visible;
                // The GIF path is assigned only the first time, so the animation source is not
                // reset on later clicks.
                if (image_loading.GifSource == null || image_loading.GifSource == "")
                {
                    string AppDictionariesRPath = Prop.AppDictionariesRPath;
                    image_loading.GifSource = "pack://siteoforigin:,,," + @"/" + AppDictionariesRPath + "Images/loading.gif";
                }
                // A click during a pending reload only re-shows the overlay and sends no second
                // command.
                if (reloadTimer == null)
                {
                    // Due time 10000 ms with period 0 makes the timer fire ReloadTimeOut once,
                    // unless an OK or Error reply disposes it first.
                    reloadTimer = new System.Threading.Timer(new TimerCallback(ReloadTimeOut), null, 10000, 0);   /// 初始啟動是10秒後
                    try
                    {
                        Func.SendMessage(this, MessageType.SendCustomCommand, "ACTIONTYPE=2", "ReloadReportData");
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.LOGERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Runs on a thread-pool thread when no reply arrived within ten seconds; it drops the
        /// timer, clears list_ReQueryOrder, hides the overlay and resets the reports.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            try
            {
                // Clearing the field lets the next reload click create a new timer.
                if (reloadTimer != null)
                {
                    reloadTimer.Dispose();
                    reloadTimer = null;
                }
                list_ReQueryOrder.Clear();
                // The overlay belongs to the UI thread, so it is hidden through the Dispatcher
                // rather than directly from the timer thread.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                {
                    border_loading.Visibility = Visibility.Hidden;
                }));
                // The report reset runs on its own thread so it does not block the timer callback,
                // and exceptions from it are discarded.
                new Thread(new ThreadStart(delegate ()
                {
                    try
                    {
                        Func.SystemLogger(LogStatus.LOGTRACE, this, "[ReloadTimeOut]");
                        if (ToggleButtons.self != null)
                        {
                            ToggleButtons.self.TradeAPI_OnReportReset();
                        }
                    }
                    catch (Exception)
                    {

                    }

                })).Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOGERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
