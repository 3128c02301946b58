/*
 * Configures and drives the position tracker widget's view. SetSettingString reads a JSON setting
 * in which StartUpParam "1" switches to the all-positions mode. The setting then goes to the view
 * model, or is held in _settingString until symbol info is ready. SetSettingItem builds the menu
 * list once and hands it to mdiWindow, and Item_Click routes each item's clicks by its Tag. The
 * min/max toggles and SizeChanged share m_bIsVisible and m_bIsMax to size the two grid rows.
 * TotalGrid_Sorting replaces the summary grid's built-in sort: it tracks the clicked column and a
 * click counter, restyles the header, then PositionSummarySort rebuilds the collection with child
 * rows kept under their group titles.
 */
using I4Framework;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PositionTracker.DataModels;
using PositionTracker.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static I4Framework.Define;

namespace PositionTracker.Views
{
    /// <summary>
    /// PositionTrackerView.xaml 的交互逻辑
    /// </summary>
    public partial class PositionTrackerView : UserControl, IMasterWidget
    {
        #region LifeCycle

        //1、设定参数
        public void SetSettingString(string setting)
        {
            // A null or empty setting skips parsing only; it still reaches the forwarding step at
            // the end of the method.
            if (!string.IsNullOrEmpty(setting))
            {
                // Parse errors are swallowed by the empty catch, leaving the mode unchanged, and
                // the raw setting is still forwarded below.
                try
                {
                    // If the top-level JSON is not an object, the cast gives null and the indexer
                    // on the next line throws into the empty catch, so the widget stays in its
                    // current mode.
                    JObject jsonObj = JsonConvert.DeserializeObject(setting) as JObject;
                    // Only a StartUpParam whose string form is exactly "1" switches mode; a JSON
                    // number 1 and a JSON string "1" both print as "1".
                    if (jsonObj["StartUpParam"] != null && jsonObj["StartUpParam"].ToString() == "1")
                    {
                        // Because the mode is set before the check at the end of the method, an
                        // all-positions setting is passed straight to the view model even when
                        // symbol info is not ready yet.
                        m_PositionType = PositionType.All;
                        this.Session = "PositionTracker_AllPosition";
                        // Send runs the menu and button changes synchronously on the captured
                        // context, so they are done before this method goes on.
                        sync.Send((s) =>
                        {
                            // The all-positions mode offers no hide-no-position option;
                            // SetSettingItem also adds that item only in Normal mode.
                            this.list_menuItem.Remove(item_hideNoPosMonth);
                            btn_hedge.Visibility = Visibility.Visible;
                        }, null);
                    }
                }
                catch { }
            }
            // The view model gets the setting when symbol info is ready or in all-positions mode;
            // otherwise it is only kept in _settingString.
            if (PositionTrackerModule._isSymbolInfoReady || m_PositionType == PositionType.All)
            {
                viewModel.SetSettingString(setting);
            }
            else
            {
                _settingString = setting;
            }

        }

        //3、构建菜单。
        private void SetSettingItem()
        {
            // Items and their Click handlers are created only while the list is empty. Later calls
            // reuse the same list and only pass it to mdiWindow again, so handlers are never
            // attached twice.
            if (list_menuItem.Count == 0)
            {
                //Greeks
                MenuItem item = null;
                // The Greeks parent holds two checkable children that Item_Click keeps mutually
                // exclusive; the first starts checked and the second unchecked.
                item = new MenuItem();
                list_menuItem.Add(item);
                item.Header = Func.GetResource("PositionTracker.Greeks", "Greeks").ToString();
                item.Tag = "Greeks";

                item.Items.Add(ItemGreekOri);
                ItemGreekOri.IsCheckable = true;
                ItemGreekOri.IsChecked = true;
                ItemGreekOri.Header = Func.GetResource("PositionTracker.GreeksOri", "GreeksOri").ToString();
                ItemGreekOri.Tag = "GreeksOri";
                ItemGreekOri.Click += new RoutedEventHandler(Item_Click);

                item.Items.Add(ItemGreeksPer);
                ItemGreeksPer.IsCheckable = true;
                ItemGreeksPer.IsChecked = false;
                //ToolTip 提示框
                ToolTip ExplainToolTip = new ToolTip();
                ExplainToolTip.Content = Func.GetResource("PositionTracker.Greeks.ToolTip", "$Greeks/市值权益").ToString();
                Style ExplainStyle = new Style(typeof(ToolTip));
                // TryFindResource returns null when the style key is missing, and the tooltip then
                // uses the default ToolTip look.
                ExplainStyle.BasedOn = this.TryFindResource("MenuItemToolTipStyle") as Style;
                ExplainToolTip.Style = ExplainStyle;
                //提示框中图标
                var surpprotInfoDarkPath = Prop.AppDictionariesAPath;
                var surpprotInfoLightPath = "questionicon-black.png";
                if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                {
                    surpprotInfoLightPath = "questionicon.png";
                }
                Image imageQuestion = new Image();
                // When the icon file is missing, the empty Image is still added to the header
                // below, but with no source, tooltip or size, so only the text shows.
                if (File.Exists(surpprotInfoDarkPath + @"Images\" + surpprotInfoLightPath))
                {
                    imageQuestion.Source = new BitmapImage(new Uri(surpprotInfoDarkPath + @"Images\" + surpprotInfoLightPath, UriKind.Relative));
                    imageQuestion.ToolTip = ExplainToolTip;//绑定ToolTip
                    imageQuestion.Margin = new Thickness(5, 1, 0, -1);
                    imageQuestion.Height = 15;
                    imageQuestion.Width = 15;
                }
                // The header needs both text and icon, so it is a horizontal StackPanel holding a
                // ContentPresenter and the Image.
                ContentPresenter presenter = new ContentPresenter();
                presenter.Content = Func.GetResource("PositionTracker.GreeksPer", "GreeksPer").ToString();
                StackPanel SP = new StackPanel();
                SP.Orientation = Orientation.Horizontal;
                SP.Margin = new Thickness(2);
                SP.Children.Add(presenter);
                SP.Children.Add(imageQuestion);

                ItemGreeksPer.Header = SP;
                ItemGreeksPer.Tag = "GreeksPer";
                ItemGreeksPer.Click += new RoutedEventHandler(Item_Click);
                // The hide-no-position item exists only in Normal mode and starts checked.
                if (m_PositionType == PositionType.Normal)
                {
                    list_menuItem.Add(item_hideNoPosMonth);
                    item_hideNoPosMonth.IsCheckable = true;
                    item_hideNoPosMonth.IsChecked = true;
                    item_hideNoPosMonth.Header = Func.GetResource("PositionMonitor.HideNoPos", "HideNoPos").ToString();
                    item_hideNoPosMonth.Tag = "HideNoPos";
                    item_hideNoPosMonth.Click += new RoutedEventHandler(Item_Click);
                }

                // Monitor is a plain action item, not checkable; its click opens the monitor
                // settings dialog through Item_Click.
                item = new MenuItem();
                list_menuItem.Add(item);
                item.Header = Func.GetResource("SettingWindow.k02", "Monitor").ToString();
                item.Tag = "Monitor";
                item.Click += new RoutedEventHandler(Item_Click);
            }

            // With no mdiWindow the list is built but not shown; a later call, once mdiWindow is
            // set, passes on the same list.
            if (mdiWindow != null)
            {
                mdiWindow.SetSettingItem(list_menuItem);
            }
        }

        //4、设定TAG
        public void SetTag(string sName)
        {
            // BeginInvoke queues the assignment on the control's dispatcher, so it can be called
            // from any thread, but Tag is not yet updated when SetTag returns.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                this.Tag = sName;
            }));
        }


        #endregion

        #region Row Title

        /// <summary>
        /// The name field is picked by the culture's suffix: for example "zh-CHS" reads "Name.CHS",
        /// "zh-CHT" reads "Name.CHT", and any other culture reads "Name.ENG".
        /// </summary>
        private string GetIcmName(string Symbol)
        {
            string sname = "";
            string culture = Prop.AppCulture;
            if (culture.EndsWith("CHS"))
            {
                sname = TCoreAPI.Util.GetSingleInstrumentInfo("Name.CHS", Symbol);
            }
            else if (culture.EndsWith("CHT"))
            {
                sname = TCoreAPI.Util.GetSingleInstrumentInfo("Name.CHT", Symbol);
            }
            else
            {
                sname = TCoreAPI.Util.GetSingleInstrumentInfo("Name.ENG", Symbol);
            }
            return sname;
        }
        #endregion

        #region Private Methond

        /// <summary>
        /// Only makes the month area visible; this handler never hides it.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            viewModel.MonthVisibility = Visibility.Visible;
        }

        //选择显示Monitor/HideNoPos(持仓)/Greeks(值)
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            // Senders that are not menu items, or items with no Tag, are ignored; the Tag string
            // picks the action.
            System.Windows.Controls.MenuItem item = sender as System.Windows.Controls.MenuItem;
            if (item == null || item.Tag == null)
                return;
            string tag = item.Tag.ToString();
            switch (tag)
            {
                case "HideNoPos":
                    // A checkable MenuItem flips IsChecked before raising Click, so this reads the
                    // state the user just chose.
                    viewModel.IsHideNoPos = item.IsChecked;
                    break;
                case "Monitor":
                    // The first click creates the dialog, gives it the view model, runs ParamsInit
                    // and shows it modally; ShowDialog blocks until it closes. Later clicks reuse
                    // Mwin and only set it Visible, with no ParamsInit and no ShowDialog.
                    if (Mwin == null)
                    {
                        Mwin = new MonitorGreeksSetting();
                        Mwin.Owner = System.Windows.Application.Current.MainWindow;
                        Mwin.viewModel = viewModel;
                        Mwin.ParamsInit();

                        Mwin.ShowDialog();
                    }
                    else
                    {
                        Mwin.Visibility = Visibility.Visible;
                    }
                    break;
                // GreeksOri and GreeksPer act as a pair: clicking one unchecks the other and
                // passes its type to GreeksClick. Clicking the item that is already checked
                // unchecks it through IsCheckable, yet GreeksClick still gets that item's type.
                case "GreeksOri"://和标的成开关
                    this.ItemGreeksPer.IsChecked = false;
                    viewModel.GreeksClick(PositionTrackerViewModel.GreeksType.Ori);
                    break;
                case "GreeksPer"://和标的成开关
                    this.ItemGreekOri.IsChecked = false;
                    viewModel.GreeksClick(PositionTrackerViewModel.GreeksType.Per);
                    break;
            }
        }
        #endregion

        #region 最大化业最小化按钮
        /// <summary>
        /// Minimised layout: the upper row takes the whole height less 27 pixels, and the lower row
        /// becomes a 25-pixel strip. For example, an ActualHeight of 427 gives 400 and 25.
        /// m_bIsVisible makes Window_SizeChanged keep this layout on resize.
        /// </summary>
        private void MinToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing the other toggle keeps one mode at a time; any Unchecked handler this
                // raises runs now, before the pixel heights below are set, so those heights win.
                this.MaxToggleButton.IsChecked = false;
                int highttemp = 0;
                // ActualHeight is 0 before the control is laid out, so the stored m_ActualHeight
                // is used instead.
                if (this.ActualHeight == 0)
                {
                    highttemp = Convert.ToInt32(m_ActualHeight) - 27;
                }
                else
                {
                    highttemp = Convert.ToInt32(this.ActualHeight) - 27;
                }
                // Rows 4 and 5 of MainGrid are the two panes these toggles resize; the indices are
                // fixed.
                MainGrid.RowDefinitions[4].Height = new GridLength(highttemp, GridUnitType.Pixel);
                MainGrid.RowDefinitions[5].Height = new GridLength(25, GridUnitType.Pixel);
                splitter1.Visibility = Visibility.Hidden;
                m_bIsVisible = true;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void MinToggleButton_UnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.MinToggleButton.IsChecked = false;
                // Back to the 0.3/0.7 star split: the upper row gets 30% of the remaining height
                // and the lower 70%, and the splitter can be dragged again.
                MainGrid.RowDefinitions[4].Height = new GridLength(0.3, GridUnitType.Star);
                MainGrid.RowDefinitions[5].Height = new GridLength(0.7, GridUnitType.Star);
                splitter1.Visibility = Visibility.Visible;
                m_bIsVisible = false;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Maximised layout: the upper row collapses to 0 and the lower row takes the whole height,
        /// using the same fallback to m_ActualHeight when ActualHeight is 0.
        /// </summary>
        private void MaxToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.MinToggleButton.IsChecked = false;
                int highttemp = 0;
                if (this.ActualHeight == 0)
                {
                    highttemp = Convert.ToInt32(m_ActualHeight);
                }
                else
                {
                    highttemp = Convert.ToInt32(this.ActualHeight);
                }
                MainGrid.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
                MainGrid.RowDefinitions[5].Height = new GridLength(highttemp, GridUnitType.Pixel);
                splitter1.Visibility = Visibility.Hidden;
                m_bIsMax = true;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void MaxToggleButton_UnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.MaxToggleButton.IsChecked = false;
                // The same star split as un-minimising; clearing m_bIsMax stops Window_SizeChanged
                // from resizing the rows in pixels.
                MainGrid.RowDefinitions[4].Height = new GridLength(0.3, GridUnitType.Star);
                MainGrid.RowDefinitions[5].Height = new GridLength(0.7, GridUnitType.Star);
                splitter1.Visibility = Visibility.Visible;
                m_bIsMax = false;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void splitter1_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Pixel-sized rows do not follow a resize, so their heights are recomputed here;
        /// star-sized rows scale by themselves, and nothing happens when neither flag is set.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // At a height of 600 this gives 573 and 27 pixels; note it uses a 27-pixel strip
                // where MinToggleButton_Checked used 25.
                if (m_bIsVisible)//底部操作栏:隐藏
                {
                    int highttemp = Convert.ToInt32(this.ActualHeight) - 27;
                    MainGrid.RowDefinitions[4].Height = new GridLength(highttemp, GridUnitType.Pixel);
                    MainGrid.RowDefinitions[5].Height = new GridLength(27, GridUnitType.Pixel);
                }
                // At a height of 600 this gives rows of 4 and 596 pixels; if both flags are set,
                // this block runs second and its sizes stay.
                if (m_bIsMax)//底部操作栏:Max
                {
                //窗口总高度-按钮高度-工具栏-title
                int highttemp = Convert.ToInt32(this.ActualHeight) - 4;
                    MainGrid.RowDefinitions[4].Height = new GridLength(4, GridUnitType.Pixel);
                    MainGrid.RowDefinitions[5].Height = new GridLength(highttemp, GridUnitType.Pixel);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }

        }
        #endregion

        #region 功能按钮
        /// <summary>
        /// 设定选择的账户
        /// </summary>
        /// <param name="obj"></param>
        private void FilterAccount(object obj)
        {
            // Only an EventPlatformArgs whose Args is a List<string> is handled; ToList stores a
            // new list, so later changes to the sender's list do not change the filter.
            if ((obj is EventPlatformArgs args) && (args.Args is List<string> list_acount))
            {
                // The old count is taken before the list is replaced, for the empty-to-empty check
                // below.
                int count = list_filter_account.Count;
                list_filter_account = list_acount.ToList();
                PositionTrackerModule.WriteLog("[FilterAccount] [" + this.GetHashCode().ToString() + "] " + list_filter_account.Count.ToString(), (int)NLoggerLevel.Info);

                // Refiltering is skipped only when the filter was empty and stays empty. Any other
                // case refilters, even an unchanged non-empty list: 0 to 0 returns, while 2 to 2
                // still calls DoFilterAccount.
                if (count == 0 && list_filter_account.Count == 0)
                {
                    return;
                }


                PositionTrackerModule.WriteLog("[PositionTracker][DoFilterAccount]", (int)NLoggerLevel.Info);
                this.viewModel.DoFilterAccount();
            }
        }

        /// <summary>
        /// Replaces the DataGrid's own sort: once Handled is set, the order comes only from
        /// PositionSummarySort.
        /// </summary>
        private void TotalGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                // With no column the event is left unhandled and returns early.
                if (e.Column == null)
                {
                    return;
                }

                e.Handled = true;

                string sHeader = e.Column.Header.ToString();
                // Headers listed in m_listUnSupportSortSummaryHeader are handled but not sorted,
                // so clicking them does nothing.
                if (m_listUnSupportSortSummaryHeader.Contains(sHeader))
                {
                    return;
                }

                // When the first summary row is a titled "ALL" section, sorting is blocked
                // entirely.
                PositionSummary posSummary = this.viewModel.PositionSummariesByContract.FirstOrDefault();
                if (posSummary != null && !string.IsNullOrEmpty(posSummary.Title) && (posSummary.Section.Equals("ALL")))
                {
                    return;
                }


                // A different column starts a new cycle at count 1. The old column's header is
                // reset to Normal while m_sortSummaryColumn still points to it, and on the first
                // sort it is null, so the reset does nothing. Then the new column gets the
                // Descending style.
                if (this.m_sortSummaryColumn == null || !this.m_sortSummaryColumn.Equals(e.Column))
                {
                    this.m_intSummarySortCount = 1;
                    if (this.m_sortSummaryColumn != null)
                    {
                        sHeader = this.m_sortSummaryColumn.Header.ToString();
                    }
                    SetSummaryColumnHeaderStyle(sHeader, 0);
                    this.m_sortSummaryColumn = e.Column;
                    sHeader = e.Column.Header.ToString();
                    SetSummaryColumnHeaderStyle(sHeader, 1);
                    PositionSummarySort(e.Column);
                }
                else
                {
                    // Clicking the same column advances the counter. Columns in
                    // m_listSupportAbsoluteSummaryHeader cycle 1, 2, 3, 1 (descending, ascending,
                    // absolute), and the others cycle 1, 2, 1. For example, a third click on an
                    // absolute-capable column reaches 3 and gets the Absolute style.
                    this.m_intSummarySortCount++;
                    if (m_listSupportAbsoluteSummaryHeader.Contains(sHeader))
                    {
                        if (this.m_intSummarySortCount == 4)
                        {
                            this.m_intSummarySortCount = 1;
                        }
                    }
                    else
                    {
                        if (this.m_intSummarySortCount == 3)
                        {
                            this.m_intSummarySortCount = 1;
                        }
                    }
                    // The same counter is read by the sorter in PositionSummarySort, so the header
                    // style and the row order come from one value.
                    switch (this.m_intSummarySortCount)
                    {
                        case 1:
                            SetSummaryColumnHeaderStyle(sHeader, 1);
                            break;
                        case 2:
                            SetSummaryColumnHeaderStyle(sHeader, 2);
                            break;
                        case 3:
                            SetSummaryColumnHeaderStyle(sHeader, 3);
                            break;
                    }
                    PositionSummarySort(e.Column);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps type 0 to 3 to a style suffix and builds a resource key from a per-column prefix
        /// plus that suffix. For example, the $Gamma header with type 2 loads
        /// "GammaColumnHeaderStyle_Ascending". The style always goes on m_sortSummaryColumn; the
        /// header text only picks the prefix, and nothing happens while that field is null.
        /// </summary>
        private void SetSummaryColumnHeaderStyle(string header, int type)
        {
            try
            {
                string sType = null;
                switch (type)
                {
                    case 0:
                        sType = "Normal";
                        break;
                    case 1:
                        sType = "Descending";
                        break;
                    case 2:
                        sType = "Ascending";
                        break;
                    case 3:
                        sType = "Absolute";
                        break;
                }
                if (this.m_sortSummaryColumn != null)
                {
                    // Headers are compared with the resource text, so matching follows the current
                    // UI language; the first match sets the style and returns.
                    if (header.Equals(Func.GetResource("PositionReport.k101", "持仓 Delta").ToString()))
                    {
                        // Each call wraps the found resource in a new Style; a missing key leaves
                        // BasedOn null and the header falls back to its default look.
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("PosDeltaColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.TGrid01", "$Delta").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("DDeltaColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.1%Delta", "1%$Delta").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("1%DeltaColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.Gamma", "$Gamma").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("GammaColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.TGrid02", "1%$Gamma").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("DGammaColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.TGrid03", "$Theta").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("DThetaColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.TGrid04", "$Vega").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("DVegaColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.TGrid05", "$Rho").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("DRhoColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.TGrid08", "$时间价值").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("DTimeValueColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.TGrid12", "多仓$时间价值").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("LongDTimeValueColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.TGrid13", "空仓$时间价值").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("ShortDTimeValueColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.TGrid16", "估算当日盈亏").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("TodayPLColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.TGrid06", "估算平仓盈亏").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("ClosePLColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.TGrid14", "多仓$Theta/$时间价值").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("ThetaLongDTimeValueColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.TGrid15", "空仓$Theta/$时间价值").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("ThetaShortDTimeValueColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionReport.k108", "估算理论盈亏").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("TheoryPLColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.Charm", "$Charm").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("DCharmColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.Vanna", "$Vanna").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("DVannaColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.1%Vanna", "1%$Vanna").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("PctDVannaColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.Vomma", "$Vomma").ToString()))
                    {
                        m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("DVommaColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.Speed", "$Speed").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("DSpeedColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    if (header.Equals(Func.GetResource("PositionTracker.Zomma", "$Zomma").ToString()))
                    {
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("DZommaColumnHeaderStyle_" + sType) as Style };
                        return;
                    }
                    else
                    {
                        // Any header not matched above gets the generic DataGridColumnHeaderStyle_
                        // family.
                        this.m_sortSummaryColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = this.TryFindResource("DataGridColumnHeaderStyle_" + sType) as Style };
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Rebuilds PositionSummariesByContract in place. Plain rows stay at the top in their old
        /// order, and each group title row is followed by its children. With a column, the title
        /// rows are ordered by SmartPositionSummarySorter; called with no column, the grouping is
        /// restored in the old order.
        /// </summary>
        public void PositionSummarySort(DataGridColumn dataGridColumn = null)
        {
            // The lock on the collection is held across the synchronous dispatcher calls, so other
            // code locking the same collection waits until the rebuild ends.
            lock (this.viewModel.PositionSummariesByContract)
            {
                try
                {
                    List<PositionSummary> listGroupTitleData = new List<PositionSummary>();
                    // The snapshot is taken before Clear, and Distinct drops duplicate entries
                    // under PositionSummary's equality.
                    List<PositionSummary> listOldSource = this.viewModel.PositionSummariesByContract.Distinct().ToList();
                    Dictionary<string, List<PositionSummary>> dicGroupItem = new Dictionary<string, List<PositionSummary>>();
                    // Dispatcher.Invoke is synchronous, so the collection is empty before any row
                    // is added back.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.viewModel.PositionSummariesByContract.Clear();
                    });

                    foreach (PositionSummary item in listOldSource)
                    {
                        // Rows with neither Title nor GroupName go back at once, in snapshot
                        // order. Rows flagged IsGroup are group titles kept for sorting, and all
                        // other rows are children bucketed by GroupName.
                        if (string.IsNullOrEmpty(item.Title) && string.IsNullOrEmpty(item.GroupName))
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                this.viewModel.PositionSummariesByContract.Add(item);
                            });
                        }
                        else if (item.IsGroup)
                        {
                            listGroupTitleData.Add(item);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(item.GroupName))
                            {
                                if (!dicGroupItem.ContainsKey(item.GroupName))
                                {
                                    dicGroupItem.Add(item.GroupName, new List<PositionSummary>());
                                }
                            }
                            // Children are placed later under the title whose Section equals their
                            // GroupName.
                            dicGroupItem[item.GroupName].Add(item);
                        }
                    }
                    // With no title rows and exactly one group, that group's children become the
                    // rows that get ordered, so they are sorted one by one.
                    if (listGroupTitleData.Count == 0 && dicGroupItem.Count == 1)
                    {
                        string sgroup = null;
                        // There is only one key here, so the loop just picks it.
                        foreach (string key in dicGroupItem.Keys)
                        {
                            sgroup = key;
                        }
                        foreach (PositionSummary item in dicGroupItem[sgroup])
                        {
                            listGroupTitleData.Add(item);
                        }
                    }


                    // Everything after this runs on the UI thread, since the collection is bound
                    // to the grid.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (dataGridColumn == null)
                        {
                            foreach (PositionSummary item in listGroupTitleData)
                            {
                                this.viewModel.PositionSummariesByContract.Add(item);
                                if (dicGroupItem.ContainsKey(item.Section))
                                {
                                    foreach (PositionSummary posSummary in dicGroupItem[item.Section])
                                    {
                                        this.viewModel.PositionSummariesByContract.Add(posSummary);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An empty SortMemberPath gives nothing to sort on, so rows are
                            // regrouped in snapshot order.
                            if (!dataGridColumn.SortMemberPath.Equals(""))
                            {
                                // The arrow direction flips from the column's current one:
                                // Ascending becomes Descending, and Descending or null becomes
                                // Ascending. The row order itself comes from the sorter, which
                                // uses m_intSummarySortCount and the member path.
                                ListSortDirection listSortDirection = (dataGridColumn.SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
                                // Only title rows are ordered; each title's children follow it in
                                // their original relative order.
                                foreach (var item in listGroupTitleData.OrderBy(x => x, new SmartPositionSummarySorter(this.m_intSummarySortCount, dataGridColumn.SortMemberPath)))
                                {
                                    // This code already runs on the dispatcher thread, so this
                                    // nested Invoke runs inline.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        this.viewModel.PositionSummariesByContract.Add(item);
                                        if (dicGroupItem.ContainsKey(item.Section))
                                        {
                                            foreach (PositionSummary posSummary in dicGroupItem[item.Section])
                                            {
                                                this.viewModel.PositionSummariesByContract.Add(posSummary);
                                            }
                                        }
                                    });
                                }
                                // Set after the rows are added, so the column header shows the
                                // flipped arrow.
                                dataGridColumn.SortDirection = new ListSortDirection?(listSortDirection);
                            }
                            else
                            {
                                foreach (PositionSummary item in listGroupTitleData)
                                {
                                    this.viewModel.PositionSummariesByContract.Add(item);
                                    if (dicGroupItem.ContainsKey(item.Section))
                                    {
                                        foreach (PositionSummary posSummary in dicGroupItem[item.Section])
                                        {
                                            this.viewModel.PositionSummariesByContract.Add(posSummary);
                                        }
                                    }
                                }
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }
        #endregion

    }
}
