/*
 * Wires the position tracker view to its view model and handles its grid mouse and context-menu
 * events. The constructor binds the detail, subtotal and month grids, registers the reset and
 * symbol messages, attaches each grid's context menu, and renames or drops widget-launch menu
 * entries using a name map read from a text file. The header mouse handlers for DetailGrid and
 * TotalGrid share the fields dch, dindex and dminwitch: a left-button press records the header and
 * its width, and the matching release compares widths to tell a resize from a sort click. A resize
 * is saved through SaveWidth into a comma-separated app property at the column's display index, so
 * the press handler must run before the release handler. Other handlers gate context-menu items,
 * drive the break-even tool and greeks monitor windows, and publish quick-order events from
 * position cells.
 */
using Puzzle.Predefine.AttachedProp;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using TCoreAPI;
using PositionTracker.ViewModels;
using System.Threading;
using System.ComponentModel;
using PositionTracker.DataModels;
using static I4Framework.Define;
using Func = I4Framework.Func;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Domains;

namespace PositionTracker.Views
{
    public partial class PositionTrackerView : UserControl, INotifyPropertyChanged, IMasterWidget
    {
        private Guid channel = Guid.Empty;
        private List<MenuItem> list_menuItem = new List<MenuItem>();// 加入單子快捷鍵

        public string Session = "PositionTracker";
        private string _sMonitorSymbol = "";
        public string SymbolName = "";
        public bool _Check = true;
        private int frozenColumnIndex = -1;
        private int RTfrozenColumnIndex = -1;
        private int TfrozenColumnIndex = -1;
        private int _FrontSize = 14;
        private int _RowHeight = 30;
        /// <summary>
        /// Display index of the column header hit by the last left-button press on DetailGrid or
        /// TotalGrid, or -1 when that press missed every header; both grids share it.
        /// </summary>
        private int dindex = -1;
        /// <summary>
        /// Width of the pressed column at press time; the release handler compares against it, so
        /// an unchanged width means the press was a sort click rather than a resize.
        /// </summary>
        private double dminwitch = -1;
        public Dictionary<string, string> selectKeyMap = new Dictionary<string, string>();
        public MenuItem ItemGreekOri = new MenuItem();
        public MenuItem ItemGreeksPer = new MenuItem();

        private MenuItem item_hideNoPosMonth = new MenuItem();  // 隱藏無倉位月份
        public List<string> list_filter_account = new List<string>();
        /// <summary>
        /// Localized header texts, each resolved once through Func.GetResource with the given
        /// fallback when the view instance is created.
        /// </summary>
        private List<string> m_listSupportAbsoluteSummaryHeader = new List<string>()
        {
            Func.GetResource("PositionTracker.TGrid01", "$Delta").ToString(),
            Func.GetResource("PositionTracker.1%Delta", "1%$Delta").ToString(),
            Func.GetResource("PositionTracker.Gamma", "$Gamma").ToString(),            
            Func.GetResource("PositionTracker.TGrid02", "1%$Gamma").ToString(),
            Func.GetResource("PositionTracker.TGrid03", "$Theta").ToString(),
            Func.GetResource("PositionTracker.TGrid04", "$Vega").ToString(),
            Func.GetResource("PositionTracker.TGrid05", "$Rho").ToString(),
            Func.GetResource("PositionReport.k15", "逐笔浮动盈亏").ToString(),
            Func.GetResource("PositionTracker.TGrid08", "$时间价值").ToString(),
            Func.GetResource("PositionTracker.TGrid12", "多仓$时间价值").ToString(),
            Func.GetResource("PositionTracker.TGrid13", "空仓$时间价值").ToString(),
            Func.GetResource("PositionTracker.TGrid16", "估算当日盈亏").ToString(),
            Func.GetResource("PositionTracker.TGrid06", "估算平仓盈亏").ToString(),
            Func.GetResource("PositionTracker.TGrid17", "估算日内盈亏").ToString(),
            Func.GetResource("PositionTracker.TGrid07", "逐日浮动盈亏").ToString(),            
            Func.GetResource("PositionTracker.TGrid14", "多仓$Theta/$时间价值").ToString(),            
            Func.GetResource("PositionTracker.TGrid15", "空仓$Theta/$时间价值").ToString(),
            Func.GetResource("PositionReport.k108", "估算理论盈亏").ToString(),
            Func.GetResource("PositionTracker.Charm", "$Charm").ToString(),
            Func.GetResource("PositionTracker.Vanna", "$Vanna").ToString(),
            Func.GetResource("PositionTracker.1%Vanna", "1%$Vanna").ToString(),
            Func.GetResource("PositionTracker.Vomma", "$Vomma").ToString(),
            Func.GetResource("PositionTracker.Speed", "$Speed").ToString(),
            Func.GetResource("PositionTracker.Zomma", "$Zomma").ToString(),
            Func.GetResource("PositionTracker.TGrid27", "总持仓").ToString(),
            Func.GetResource("PositionTracker.TGrid20", "净成交").ToString(),
            Func.GetResource("PositionTracker.TGrid29", "总成交").ToString(),
            Func.GetResource("PositionTracker.TGrid10", "市值").ToString(),
            Func.GetResource("PositionTracker.YdOrgPnL", "昨持损益").ToString(),
            Func.GetResource("PositionTracker.TGrid26", "权利仓").ToString(),
            Func.GetResource("PositionTracker.TGrid28", "总开仓").ToString(),
            Func.GetResource("PositionTracker.TGrid30", "昨总留仓").ToString(),
            Func.GetResource("PositionTracker.TGrid31", "成交持仓比").ToString(),
            Func.GetResource("PositionTracker.OrderNumbers", "委托笔数").ToString(),
            Func.GetResource("PositionTracker.DealNumbers", "成交笔数").ToString(),
            Func.GetResource("PositionTracker.DeleteNumbers", "删单笔数").ToString(),
            Func.GetResource("PositionTracker.YdOrgQty", "昨留仓").ToString(),            
            Func.GetResource("PositionTracker.EstCommission", "估算手续费").ToString(),
            Func.GetResource("PositionTracker.UsedMargin", "占用保证金").ToString(),            
            Func.GetResource("PositionTracker.k05", "净仓").ToString(),
            Func.GetResource("PositionReport.k101", "持仓 Delta").ToString(),
            Func.GetResource("PositionReport.SqrtVega", "调整后 $Vega").ToString()
        };

        /// <summary>
        /// Starts empty; nothing is added to it here.
        /// </summary>
        private List<string> m_listUnSupportSortSummaryHeader = new List<string>()
        {
        };

        /// <summary>
        /// Detail-grid header texts, resolved the same way as the summary list when the view is
        /// created.
        /// </summary>
        private List<string> m_listSupportAbsoluteDetailHeader = new List<string>()
        {
            Func.GetResource("PositionReport.k15", "逐笔浮动盈亏").ToString(),
            Func.GetResource("PositionReport.k101", "持仓 Delta").ToString(),
            Func.GetResource("PositionReport.k102", "$Delta").ToString(),
            Func.GetResource("PositionTracker.1%Delta", "1%$Delta").ToString(),
            Func.GetResource("PositionTracker.Gamma", "$Gamma").ToString(),            
            Func.GetResource("PositionReport.k100", "1%$Gamma").ToString(),
            Func.GetResource("PositionReport.k103", "$Theta").ToString(),
            Func.GetResource("PositionReport.k104", "$Vega").ToString(),
            Func.GetResource("PositionReport.k105", "$Rho").ToString(),
            Func.GetResource("PositionTracker.Charm", "$Charm").ToString(),
            Func.GetResource("PositionTracker.Vanna", "$Vanna").ToString(),
            Func.GetResource("PositionTracker.1%Vanna", "1%$Vanna").ToString(),
            Func.GetResource("PositionTracker.Vomma", "$Vomma").ToString(),
            Func.GetResource("PositionTracker.Speed", "$Speed").ToString(),
            Func.GetResource("PositionTracker.Zomma", "$Zomma").ToString(),
            Func.GetResource("PositionTracker.TGrid08", "$时间价值").ToString(),
            Func.GetResource("PositionReport.k107", "估算当日盈亏").ToString(),
            Func.GetResource("PositionReport.k108", "估算理论盈亏").ToString(),
            Func.GetResource("PositionReport.k41", "逐日浮动盈亏").ToString(),
            Func.GetResource("PositionTracker.YdOrgPnL", "昨持损益").ToString(),
            Func.GetResource("PositionTracker.k05", "净仓").ToString(),
            Func.GetResource("PositionTracker.k06", "多仓").ToString(),
            Func.GetResource("PositionTracker.k07", "空仓").ToString(),
            Func.GetResource("PositionTracker.k39", "多仓均价").ToString(),
            Func.GetResource("PositionTracker.k40", "空仓均价").ToString(),
            Func.GetResource("PositionTracker.k89", "开仓均价").ToString(),
            Func.GetResource("PositionTracker.k12","市值").ToString(),
            Func.GetResource("PositionTracker.Strike", "行权价").ToString(),
            Func.GetResource("PositionTracker.YdOrgQty", "昨留仓").ToString(),
            Func.GetResource("PositionTracker.EstCommission", "估算手续费").ToString(),
            Func.GetResource("PositionTracker.UsedMargin", "占用保证金").ToString(),
        };

        /// <summary>
        /// Holds a single localized header text.
        /// </summary>
        private List<string> m_listUnSupportSortDetailHeader = new List<string>()
        {
            Func.GetResource("PositionReport.k00", "交易").ToString(),
        };

        /// <summary>
        /// Thread-safe queue, so strings can be enqueued and dequeued from different threads
        /// without locking.
        /// </summary>
        public ConcurrentQueue<string> ResetQueue = new ConcurrentQueue<string>();

        public string select_callputitem = "";

        private string m_month = "";

        private string m_cp = "";

        /// <summary>
        /// Thread-safe queue of summaries, usable across threads in the same way as ResetQueue.
        /// </summary>
        public ConcurrentQueue<PositionSummary> queue_CalcHedgeQty = new ConcurrentQueue<PositionSummary>();
        public PositionTrackerView()
        {
            // Any exception during setup is written to the system log, and the view keeps whatever
            // was wired before the failure.
            try
            {
                InitializeComponent();
                // Captures the UI thread's synchronization context, because the constructor runs
                // on the thread that owns the control.
                sync = SynchronizationContext.Current;
                // DataContext is set by InitializeComponent, so this must follow it; if
                // DataContext is not a PositionTrackerViewModel, viewModel is null, the next line
                // throws and setup stops in the catch.
                viewModel = DataContext as PositionTrackerViewModel;
                viewModel.view = this;
                viewModel.SetService();
                SubtotalGrid.ItemsSource = viewModel.SubTitleSummaryView;
                MonthGrid.ItemsSource = viewModel.MonthGreekSummaries;

                // Registers each message name this view will receive through the framework's
                // message bus.
                I4Framework.Func.RegisterMessage(this, "PositionTracker_ResetToTotalDefault", false);
                I4Framework.Func.RegisterMessage(this, "PositionTracker_ResetToSubTotalDefault", false);
                I4Framework.Func.RegisterMessage(this, "PositionTracker_ResetToDefault", false);
                I4Framework.Func.RegisterMessage(this, "PositionTracker_ResetToMonthDefault", false);
                I4Framework.Func.RegisterMessage(this, "PositionTracker_SymbolInfoUpdate", false);
                this.DetailGrid.ItemsSource = this.viewModel.PositionLists;

                // Menus come from the control's resources; an `as` cast leaves the field null if a
                // resource is missing or of another type.
                DataGridRightButtonMenu = this.Resources["DataGridRightButtonMenu"] as ContextMenu;
                DetailGrid.ContextMenu = DataGridRightButtonMenu;
                // Adjusts item visibility each time the menu opens, based on whether a row is
                // selected.
                DetailGrid.ContextMenuOpening += DetailGrid_ContextMenuOpening1;

                TotalGridRightButtonMenu = this.Resources["TotalGridRightButtonMenu"] as ContextMenu;
                TotalGrid.ContextMenu = TotalGridRightButtonMenu;
                TotalGridRightButtonMenu_total = this.Resources["TotalGridRightButtonMenu_total"] as ContextMenu;
                TotalGrid_total.ContextMenu = TotalGridRightButtonMenu_total;

                SubTotalGridRightButtonMenu = this.Resources["SubTotalGridRightButtonMenu"] as ContextMenu;
                SubtotalGrid.ContextMenu = SubTotalGridRightButtonMenu;
                SubtotalGrid.ContextMenuOpening += SubtotalGrid_ContextMenuOpening;

                MonthGridRightButtonMenu = this.Resources["MonthGridRightButtonMenu"] as ContextMenu;
                MonthGrid.ContextMenu = MonthGridRightButtonMenu;

                // Each line of widget_menu.txt is "key,display name"; lines with fewer than two
                // comma fields are skipped, fields after the second are ignored, and a repeated
                // key keeps its last value. For example, "A,B,C" maps A to B.
                string settingPath = Prop.AppCulturePath + "widget_menu.txt";
                if (System.IO.File.Exists(settingPath))
                {
                    using (System.IO.StreamReader sw = new System.IO.StreamReader(settingPath))
                    {
                        string tmp_read = null;
                        while ((tmp_read = sw.ReadLine()) != null)//一行一行讀入檔案
                        {
                            string[] array_tmpread = tmp_read.Split(',');
                            if (array_tmpread.Length > 1)
                            {
                                dict_widget_name[array_tmpread[0]] = array_tmpread[1];
                            }
                        }
                    }
                }

                // IsMergeTab is read from the Session section of UserSetting.ini with a default of
                // "0"; only "1" sets isMergeTab, and any other value leaves it unchanged.
                string isMergeTab_file = Prop.AppRootPath + @"UserSetting.ini";
                if (Util.ReadString(Session, "IsMergeTab", "0", isMergeTab_file, "utf-8", 1024) == "1")
                {
                    isMergeTab = true;
                }

                // Replaces XAML header and label texts with localized resources, using the given
                // text when a resource key is absent.
                text_noData.Text = Func.GetResource("PositionTracker.NoData", "无统计资料").ToString();
                col_productShowName.Header = Func.GetResource("PositionReport.k04.1", "合约名称").ToString();
                col_TdBSPnL.Header = Func.GetResource("PositionReport.TdBSPnL", "估算日内盈亏").ToString();
                col_ChineseContractName.Header = Func.GetResource("PositionReport.ChineseContractName", "中文合约名称").ToString();

                // 多總計設定
                textBlock_subTotalType.Text = Func.GetResource("PositionReport.SubTotalType", "总计类型").ToString();
                comboBoxItem_subTotal1.Content = Func.GetResource("PositionTracker.SubTotal.Underlying", "依标的").ToString();
                comboBoxItem_subTotal2.Content = Func.GetResource("PositionTracker.SubTotal.Contract", "依合约").ToString();
                comboBoxItem_subTotal3.Content = Func.GetResource("PositionTracker.SubTotal.Account", "依账号").ToString();
                comboBoxItem_subTotal4.Content = Func.GetResource("PositionTracker.SubTotal.Excahnge", "依交易所").ToString();
                col_RiskRate.Header = Func.GetResource("RealtimeFund.Title.k16", "风险率(%)").ToString();
                col_SubTotal_Title.Header = Func.GetResource("PositionTracker.SubTotal.UnderlyingTitle", "标的").ToString();
                // End 多總計設定

                // 新增避險 begin
                checkBox_doNotAddToTodayPosition.Content = Func.GetResource("PositionTracker.DoNotAddToTodayPosition", "不計入本日結算倉位").ToString();
                btn_hedge.Content = Func.GetResource("PositionTracker.OnClickHedge", "一鍵避險").ToString();
                col_HedgeProduct.Header = Func.GetResource("PositionTracker.SubTotal.HedgeProduct", "避险商品").ToString();
                col_HedgeQty.Header = Func.GetResource("PositionTracker.SubTotal.HedgeQty", "避险数量").ToString();
                col_OptionPositionDelta.Header = Func.GetResource("PositionTracker.SubTotal.OptionPositionDelta", "期权持仓 Delta").ToString();
                col_OptionPositionGamma.Header = Func.GetResource("PositionTracker.SubTotal.OptionPositionGamma", "期权持仓 Gamma").ToString();
                col_TodayDDelta.Header = Func.GetResource("PositionTracker.SubTotal.TodayDDelta", "今日成交 $Delta").ToString();
                col_TodayDTheta.Header = Func.GetResource("PositionTracker.SubTotal.TodayDTheta", "今日成交 $Theta").ToString();
                col_TodayDVega.Header = Func.GetResource("PositionTracker.SubTotal.TodayDVega", "今日成交 $Vega").ToString();
                col_TodayPctDGamma.Header = Func.GetResource("PositionTracker.SubTotal.TodayPctDGamma", "今日成交 1%$Gamma").ToString();
                //End 新增避險 

                // 新增greeks欄位
                col_PositionGamma.Header = Func.GetResource("PositionTracker.PositionGamma", "持仓 Gamma").ToString(); 
                col_GTRatio.Header = Func.GetResource("PositionTracker.$Gamma/$Theta", "$Gamma/$Theta").ToString();
                col_LongGTRatio.Header = Func.GetResource("PositionTracker.Long$Gamma/Long$Theta", "多仓$Gamma/$Theta").ToString();
                col_ShortGTRatio.Header = Func.GetResource("PositionTracker.Short$Gamma/Short$Theta", "空仓$Gamma/$Theta").ToString();
                col_TodayQty.Header = Func.GetResource("PositionTracker.TodayQty", "今日成交").ToString();

                // Failures in this block are swallowed and are not logged, unlike the outer catch.
                try
                {
                    if (DataGridRightButtonMenu != null)
                    {
                        // Iterates over a copy of the items, because removing from Items while
                        // enumerating it directly would throw.
                        foreach (object od in DataGridRightButtonMenu.Items.Cast<object>().ToList())
                        {
                            MenuItem mi_menuitem = od as MenuItem;
                            // Only items tagged "OpenWidget_…" are affected; an item whose header
                            // appears in the widget name map takes the mapped name, and any other
                            // such item is removed from the menu.
                            if (mi_menuitem != null && mi_menuitem.Tag != null && mi_menuitem.Tag.ToString().StartsWith("OpenWidget_"))
                            {
                                if (dict_widget_name.ContainsKey(mi_menuitem.Header.ToString()))
                                {
                                    mi_menuitem.Header = dict_widget_name[mi_menuitem.Header.ToString()];
                                }
                                else
                                {
                                    DataGridRightButtonMenu.Items.Remove(mi_menuitem);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                { }
            }
            catch (Exception ex)
            {
                Func.SystemLogger( Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace});
            }
        }

        /// <summary>
        /// Enables subtotal menu items against the currently selected summary m_sumPos; every item
        /// must be a MenuItem with a non-null Tag, because the loop casts each item and calls
        /// Tag.ToString().
        /// </summary>
        private void SubtotalGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            foreach (MenuItem menuItem in SubTotalGridRightButtonMenu.Items)
            {
                // Hedge is enabled only when a summary is selected, it has both a hedge symbol
                // type and a hedge symbol, and the type is not "Future".
                if (menuItem.Tag.ToString() == "Hedge")
                {
                    if (m_sumPos == null)
                    {
                        menuItem.IsEnabled = false;
                        continue;
                    }

                    if (string.IsNullOrEmpty(m_sumPos.HedgeSymbolType) || string.IsNullOrEmpty(m_sumPos.HedgeSymbol) || m_sumPos.HedgeSymbolType == "Future")
                    {
                        menuItem.IsEnabled = false;
                        continue;
                    }

                    menuItem.IsEnabled = true;
                    continue;
                }

                // ClearHedgeProduct only needs a selected summary with a hedge symbol. For
                // example, a summary whose type is "Future" and whose symbol is set disables Hedge
                // but still enables ClearHedgeProduct.
                if (menuItem.Tag.ToString() == "ClearHedgeProduct")
                {
                    if (m_sumPos == null)
                    {
                        menuItem.IsEnabled = false;
                        continue;
                    }

                    if (string.IsNullOrEmpty(m_sumPos.HedgeSymbol))
                    {
                        menuItem.IsEnabled = false;
                        continue;
                    }

                    menuItem.IsEnabled = true;
                    continue;
                }
            }
        }

        //明細右鍵彈出選單控制        
        private void DetailGrid_ContextMenuOpening1(object sender, ContextMenuEventArgs e)
        {
            // With no selected row, every separator and every item except column settings and
            // Excel export is collapsed; those two items are matched by localized header text
            // whose fallback is empty.
            if (this.DetailGrid.SelectedItem == null)
            {
                foreach (Object obj in DataGridRightButtonMenu.Items)
                {
                    MenuItem Item = obj as MenuItem;
                    if (Item != null)
                    {
                        if ((Item.Header.ToString() != Func.GetResource("PositionTracker.ColumnSetting", "").ToString())
                            && (Item.Header.ToString() != Func.GetResource("PositionTracker.ExportExcel", "").ToString()))
                        {
                            Item.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        Separator separator = obj as Separator;
                        if (separator != null)
                        {
                            separator.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
            }
            else
            {
                // With a row selected, every item and separator is made visible again.
                foreach (Object obj in DataGridRightButtonMenu.Items)
                {
                    MenuItem Item = obj as MenuItem;
                    if (Item != null)
                    {
                        Item.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        Separator separator = obj as Separator;
                        if (separator != null)
                        {
                            separator.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the stored comma-separated widths, replaces the entry at the given display index,
        /// and writes the list back; grids other than DetailGrid and TotalGrid are ignored. For
        /// example, "80,120,60" with index 1 and width 150 becomes "80,150,60". The index must fall
        /// inside the stored list.
        /// </summary>
        private void SaveWidth(DataGrid DG, double Width, int index)
        {
            if (DG == DetailGrid)
            {
                string[] SS_widths = Func.GetAppCommonProperty("PositionTracker_PositionColumnWidth", "").ToString().Split(',');
                // The slot is chosen by display index, so positions follow the on-screen column
                // order.
                SS_widths[index] = Width.ToString();
                Func.SetAppCommonProperty("PositionTracker_PositionColumnWidth", String.Join(",", SS_widths.ToArray()), false, null);
            }
            else if (DG == TotalGrid)
            {
                string[] SST_widths = Func.GetAppCommonProperty("PositionTracker_PositionTColumnWidth", "").ToString().Split(',');
                SST_widths[index] = Width.ToString();
                Func.SetAppCommonProperty("PositionTracker_PositionTColumnWidth", String.Join(",", SST_widths.ToArray()), false, null);
            }
        }
        /// <summary>
        /// Walks up the visual tree from the released element to find a column header; a release
        /// outside any header clears the press state.
        /// </summary>
        private void TotalGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject obj = (DependencyObject)e.OriginalSource;

            while ((obj != null) && (!(obj is DataGridColumnHeader)))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            if (obj == null)
            {
                dch = null;
                dindex = -1;
                return;
            }
            if (obj is DataGridColumnHeader)
            {
                DataGridColumnHeader dataheader = (obj as DataGridColumnHeader);
                //處理SORT狀況與拉寬後且沒有放開的狀況
                if (dindex == dataheader.DisplayIndex && dataheader.ToString() == dch.ToString())
                {
                    // An unchanged width means a sort click, so nothing is saved. For example, a
                    // column pressed at width 80 and released at 110 saves 110, while one released
                    // at 80 saves nothing.
                    if (this.TotalGrid.Columns[dindex].Width.DisplayValue == dminwitch)//處理按了之後的SORT
                        return;
                    SaveWidth(TotalGrid, this.TotalGrid.Columns[dindex].Width.DisplayValue, dindex);
                }
            }
        }

        /// <summary>
        /// Records the pressed header, its display index and its current width for the release
        /// handler; a press outside any header resets the record.
        /// </summary>
        private void TotalGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject obj = (DependencyObject)e.OriginalSource;

            while ((obj != null) && (!(obj is DataGridColumnHeader)))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            if (obj == null)
            {
                dch = null;
                dindex = -1;
                return;
            }
            if (obj is DataGridColumnHeader)
            {
                dch = (obj as DataGridColumnHeader);
                dindex = dch.DisplayIndex;
                dminwitch = this.TotalGrid.Columns[dindex].Width.DisplayValue;
                // Lowers the column's minimum width to 1, so it can be dragged narrower than its
                // previous minimum.
                this.TotalGrid.Columns[dindex].MinWidth = 1;
            }
        }

        /// <summary>
        /// Same press-and-release comparison as TotalGrid, applied to DetailGrid and saved under
        /// the detail width property.
        /// </summary>
        private void DetailGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject obj = (DependencyObject)e.OriginalSource;

            while ((obj != null) && (!(obj is DataGridColumnHeader)))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            if (obj == null)
            {
                dch = null;
                dindex = -1;
                return;
            }
            if (obj is DataGridColumnHeader)
            {
                DataGridColumnHeader dataheader = (obj as DataGridColumnHeader);
                //處理SORT狀況
                if (dindex == dataheader.DisplayIndex && dataheader.ToString() == dch.ToString())
                {

                    // An unchanged width means the header was clicked to sort rather than resized.
                    if (this.DetailGrid.Columns[dindex].Width.DisplayValue == dminwitch)
                        return;

                    SaveWidth(DetailGrid, this.DetailGrid.Columns[dindex].Width.DisplayValue, dindex);
                }
            }
        }

        /// <summary>
        /// Captures header, display index and width for DetailGrid, in the same way as the
        /// TotalGrid press handler.
        /// </summary>
        private void DetailGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject obj = (DependencyObject)e.OriginalSource;

            while ((obj != null) && (!(obj is DataGridColumnHeader)))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            if (obj == null)
            {
                dch = null;
                dindex = -1;
                return;
            }
            if (obj is DataGridColumnHeader)
            {
                dch = (obj as DataGridColumnHeader);
                dindex = dch.DisplayIndex;
                dminwitch = this.DetailGrid.Columns[dindex].Width.DisplayValue;
                this.DetailGrid.Columns[dindex].MinWidth = 1;
            }
        }
        //清空損益平衡監控
        private void clearcal()
        {
            
            // Each monitored cell gets its saved original style back before the list is emptied,
            // because clearing drops the only references to those cells.
            foreach (CalMember cc in Common.CalList)
            {
                cc.Cell.Style = cc.Oristyle;                    
            }
            Common.CalList.Clear();
            // Tells listeners to restart the break-even tool after the monitored list is cleared.
            I4Framework.Func.SendMessage(this, Define.MessageType.URI, null, "PositionTracker_RestartCalTool");
        }
        //清空損益平衡監控
        private void ReSetImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when the break-even tool is disabled.
            if (!UseCal)//不载入损益平衡工具
                return;
            clearcal();
        }

        //打開/關閉損益平衡計算工具
        private void CalImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled first, so the click does not bubble to parent elements even when the
            // tool is disabled.
            e.Handled = true;
            if (!UseCal)//不载入损益平衡工具
                return;
            if (sender is Image)
            {
                // Three cases: with no tool window and some monitored cells, a modeless window
                // owned by the main window is created. With no monitored cells, an informational
                // dialog is shown. Otherwise the existing window is shown again and a restart
                // message is sent.
                if (Cwin == null && Common.CalList.Count != 0)
                {
                    Cwin = new ComputeTool();
                    Cwin.Owner = System.Windows.Application.Current.MainWindow;
                    Cwin.Show();
                }
                else if (Common.CalList.Count == 0)
                {
                    DialogWindow dw = new DialogWindow(false);
                    dw.Owner = System.Windows.Application.Current.MainWindow;
                    dw.Width = 320;
                    dw.Height = 180;
                    dw.txtBlock1.Text = Func.GetResource("CalToolTip.k03", "").ToString();
                    dw.ShowDialog();
                }
                else
                {
                    Cwin.Visibility = System.Windows.Visibility.Visible;
                    I4Framework.Func.SendMessage(this, Define.MessageType.URI, null, "PositionTracker_RestartCalTool");
                }

            }
        }

        //顯示倉位監控設定頁
        private void GreeksImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The first click creates the settings window, gives it the view model before
            // ParamsInit, and shows it modally; later clicks only make the existing window
            // visible.
            if (Mwin == null)
            {
                Mwin = new MonitorGreeksSetting();
                Mwin.Owner = System.Windows.Application.Current.MainWindow;
                Mwin.viewModel = this.viewModel;                
                Mwin.ParamsInit();//初始化監控設定頁                
                Mwin.ShowDialog();
            }
            else
            {
                Mwin.Visibility = System.Windows.Visibility.Visible;
            }
        }

        #region 統一處理價格點擊格事件

        /// <summary>
        /// 處理一個cell中的資料(點擊手掌賣出買進)事件
        /// </summary>
        private void DataGridCell_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGridCell dataGridCell = sender as DataGridCell;
                if (dataGridCell != null)
                {
                    PositionData DefinedData = dataGridCell.DataContext as PositionData;
                    if (DefinedData != null)
                    {
                        // The column's attached tag picks the quantity source: Quantity,
                        // SumLongQty or SumShortQty. Any other column keeps the default of "1".
                        // For example, clicking a SumShortQty cell holding 5 gives Lots 5, while
                        // clicking a price column gives Lots 1.
                        object Occ = GridCoumngTag.GetTag(dataGridCell.Column);
                        string orderQty = "1";

                        switch (Occ as string)
                        {
                            case "Quantity":
                                orderQty = DefinedData.Quantity.ToString();
                                break;

                            case "SumLongQty":
                                orderQty = DefinedData.SumLongQty.ToString();
                                break;

                            case "SumShortQty":
                                orderQty = DefinedData.SumShortQty.ToString();
                                break;

                        }

                        OpenWidgetEventPlatformArgs settingArg = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
                        settingArg.BrokerId = DefinedData.BrokerID;
                        settingArg.AccountId = DefinedData.Account;
                        settingArg.Symbol = DefinedData.Symbol;
                        // Quantity text that does not parse as an int sends 0 lots.
                        if (int.TryParse(orderQty, out int ordNum))
                        {
                            settingArg.Lots = ordNum;   
                        }
                        else
                        {
                            settingArg.Lots = 0;
                        }
                        
                        // The order box type comes from the module's global setting, and
                        // SyncSymbol asks receivers to follow the clicked symbol.
                        settingArg.Args = PositionTrackerModule.GobalSetting.OrderBoxType;
                        settingArg.SyncSymbol = true;

                        settingArg.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_QuickOrder);
                        settingArg.AddNewWindow = true;

                        // Publishes the request on the quick-order channel obtained from the
                        // module's event platform; AddNewWindow requests a new window for it.
                        PositionTrackerModule.EventPlatform.FetchEventPlatform(settingArg.EventPlatformChannel).Publish(settingArg);

                        
                    }
                }
            }
            catch (Exception error)
            {
                // Exceptions are written to the module log at level 1 instead of propagating out
                // of the mouse handler.
                PositionTrackerModule.WriteLog(error.Message + Environment.NewLine + error.StackTrace,
                    1);
            }
        }
        #endregion
    }
}
