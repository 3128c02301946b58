/*
 * Code-behind for a WPF position-tracking user control that drives four DataGrids: TotalGrid,
 * TotalGrid_total, SubtotalGrid and DetailGrid. Property setters for calculation mode, the
 * select-all check, font size and row height update the grids, save values to the framework's
 * common app properties and raise PropertyChanged through Notify. On Loaded the control removes
 * columns and menu items according to the mode, resolves its channel, marks the view model as
 * loaded and changes the layout for the all-positions type. It then defers finding the scroll
 * viewers and restoring column settings. Horizontal scrolling of TotalGrid is copied to
 * TotalGrid_total, and Unloaded clears the view model's loaded flag.
 */
using Xceed.Wpf.Toolkit;
using PositionTracker.DataModels;
using PositionTracker.ViewModels;
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static I4Framework.Define;
using CommonServiceLocator;

namespace PositionTracker.Views
{
    public partial class PositionTrackerView : UserControl, INotifyPropertyChanged, IMasterWidget, IDisposable, IChannelObject, IAddNewTabWidget, IMasterOpenWidget
    {
        /// <summary>
        /// Loaded reads this window's hash code to build the CheckSymbolPickerMerge message key, so
        /// it must be assigned before the control loads.
        /// </summary>
        public IMdiWindow mdiWindow;

        /// <summary>
        /// Of these menus, only SubTotalGridRightButtonMenu is used here: in BD mode 0, Loaded
        /// removes its items tagged Hedge and ClearHedgeProduct.
        /// </summary>
        ContextMenu DataGridRightButtonMenu;
        ContextMenu TotalGridRightButtonMenu;
        ContextMenu TotalGridRightButtonMenu_total;
        ContextMenu SubTotalGridRightButtonMenu;
        ContextMenu MonthGridRightButtonMenu;

        public IEventPlatform PositionTrackerEventPlatform;
        public string _settingString;
        IEventPlatform eventPlatform;
        IEventPlatform eventPlatformPositionService;
        IEventPlatform eventPlatformFilterAccount;
        MonitorGreeksSetting Mwin;
        PositionTrackerViewModel viewModel;
        PositionData SelectPd;

        /// <summary>
        /// Loaded reads _FirstLoaded to decide whether to refresh the subtitle after resolving a
        /// channel. _IsLoaded is set true on Loaded and false on Unloaded, and each change is
        /// passed to viewModel.SetLoaded.
        /// </summary>
        public bool _FirstLoaded = false;
        public bool _IsLoaded = false;
        /// <summary>
        /// Loaded posts the scroll-viewer lookup through this context, so it must be set before the
        /// Loaded event fires.
        /// </summary>
        public SynchronizationContext sync;

        public PositionType m_PositionType;
        /// <summary>
        /// scrollViewer1 belongs to TotalGrid and scrollViewer2 to TotalGrid_total. Both are found
        /// lazily after the first load and then kept.
        /// </summary>
        public ScrollViewer scrollViewer1;
        public ScrollViewer scrollViewer2;
        System.Windows.Controls.Primitives.DataGridColumnHeader dch;
        public bool isMergeTab;
        public string m_ActualHeight;
        public bool m_bIsVisible;
        public bool m_bIsMax;
        public DataGridColumn m_sortSummaryColumn;
        int m_intSummarySortCount;
        public DataGridColumn m_sortDetailColumn;
        public int m_intDetailSortCount;
        public Reset_Worker reset_Worker;
        public SubtotalType m_SubtotalType;
        public Worker_CalcHedgeQty worker_CalcHedgeQty;
        public PositionSummary m_sumPos;
        System.Threading.Timer timer_leave;
        public bool bIsSorting;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached, so a notification with no listeners
        /// does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        bool _UseCal;
        public bool UseCal
        {
            get { return _UseCal; }
            set
            {
                // The equality guard means reloading the images and sending the restart message
                // happen only on a real change.
                if (_UseCal == value) return;
                _UseCal = value;
                if (!_UseCal)
                {
                    // Turning calculation mode off clears its state, re-enables sorting of the
                    // detail rows, and switches to the grey background and the "un" image
                    // variants.
                    clearcal();
                    DetailGrid.CanUserSortColumns = true;
                    CalStack.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#898989");
                    CalImg.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/unmenu.png", System.Drawing.Imaging.ImageFormat.Png);
                    ReSetImg.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/unf5.png", System.Drawing.Imaging.ImageFormat.Png);
                }
                else
                {
                    // Column sorting in DetailGrid stays disabled while calculation mode is on.
                    DetailGrid.CanUserSortColumns = false;
                    CalStack.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#4485EF");
                    CalImg.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/menu.png", System.Drawing.Imaging.ImageFormat.Png);
                    // Removing the handler before adding it keeps it attached exactly once,
                    // however many times the mode is switched on.
                    CalImg.MouseLeftButtonDown -= CalImg_MouseLeftButtonDown;
                    CalImg.MouseLeftButtonDown += CalImg_MouseLeftButtonDown;
                    ReSetImg.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/f5.png", System.Drawing.Imaging.ImageFormat.Png);

                }
                // The restart message is sent on every real change, whether the mode goes on or
                // off.
                I4Framework.Func.SendMessage(this, MessageType.PositionTracker_RestartCalTool, null, "PositionTracker_RestartCalTool");

                Notify("UseCal");
            }
        }

        public bool Check
        {
            get { return _Check; }
            set
            {
                if (_Check == value)
                    return;
                _Check = value;
                // Both the _IsShow and IsShow members of each row are set while holding the lock
                // on the list, so the loop does not overlap other code that locks the same list.
                lock (viewModel.PositionLists)
                {
                    foreach (var pd in viewModel.PositionLists)
                    {
                        pd._IsShow = _Check;
                        pd.IsShow = _Check;
                    }
                }
                Notify("Check");
            }

        }

        public int FrontSize
        {
            get { return _FrontSize; }
            set
            {
                if (_FrontSize == value)
                    return;
                _FrontSize = value;
                Notify("FrontSize");
                I4Framework.Func.SetAppCommonProperty("PositionTracker_Fontsize", _FrontSize.ToString());
                foreach (var col in TotalGrid.Columns)
                {
                    // Setting the width to 0 and then back to Auto makes each column measure
                    // itself again for the new font, so columns can shrink as well as grow. Only
                    // TotalGrid and DetailGrid get this reset.
                    col.Width = new DataGridLength(0);
                    col.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                }
                TotalGrid.UpdateLayout();
                foreach (var col in DetailGrid.Columns)
                {
                    col.Width = new DataGridLength(0);
                    col.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                }
                DetailGrid.UpdateLayout();
            }
        }

        public int RowHeight
        {
            get { return _RowHeight; }
            set
            {
                if (_RowHeight == value)
                    return;
                _RowHeight = value;
                Notify("RowHeight");
                // Row height is only stored and announced; unlike FrontSize, no column widths are
                // reset here.
                I4Framework.Func.SetAppCommonProperty("PositionTracker_RowHeight", _RowHeight.ToString());
            }
        }

        void Mainpage_usercontrol_Loaded(object sender, RoutedEventArgs e)   // 太重要，不要該
        {
            // These four columns are removed on every load. Removing a column that is already gone
            // returns false and changes nothing, so repeated Loaded events are harmless.
            TotalGrid.Columns.Remove(col_sum_05);
            TotalGrid_total.Columns.Remove(col_sum_05_total);
            SubtotalGrid.Columns.Remove(col_skewDelta_subTotal);
            DetailGrid.Columns.Remove(col_skewDelta_detail);

            // In BD mode 0, the hedge, today-activity and gamma/theta-ratio columns and controls
            // are stripped from the subtotal and detail views.
            if (PositionTrackerModule.GobalSetting.BDMode == 0)
            {
                #region 刪除不需要的欄位，BD版
                if (SubTotalGridRightButtonMenu != null)
                {
                    // The items are copied with ToList first, so removing menu items during the
                    // loop does not break the enumeration of Items.
                    foreach (var item in SubTotalGridRightButtonMenu.Items.Cast<object>().ToList())
                    {
                        if (item is MenuItem menuItem && menuItem.Tag != null)
                        {
                            if (menuItem.Tag.ToString() == "Hedge" ||
                                menuItem.Tag.ToString() == "ClearHedgeProduct")
                            {
                                SubTotalGridRightButtonMenu.Items.Remove(item);
                            }
                        }
                    }
                }
                SubtotalGrid.Columns.Remove(col_HedgeProduct);
                SubtotalGrid.Columns.Remove(col_HedgeQty);
                SubtotalGrid.Columns.Remove(col_OptionPositionDelta);
                SubtotalGrid.Columns.Remove(col_OptionPositionGamma);
                SubtotalGrid.Columns.Remove(col_TodayDDelta);
                SubtotalGrid.Columns.Remove(col_TodayDTheta);
                SubtotalGrid.Columns.Remove(col_TodayDVega);
                SubtotalGrid.Columns.Remove(col_TodayPctDGamma);
                SubtotalGrid.Columns.Remove(col_gamma_theta_ratio);
                SubtotalGrid.Columns.Remove(col_long_gamma_theta_ratio);
                SubtotalGrid.Columns.Remove(col_short_gamma_theta_ratio);
                stackPanel_subTotal_function.Children.Remove(checkBox_doNotAddToTodayPosition);
                stackPanel_subTotal_function.Children.Remove(btn_hedge);

                // The check column is removed only when the control shows all position types.
                if (m_PositionType == PositionType.All)
                    DetailGrid.Columns.Remove(col_check);
                DetailGrid.Columns.Remove(col_TodayAvgBuy);
                DetailGrid.Columns.Remove(col_TodayAvgSell);
                DetailGrid.Columns.Remove(col_TodayBuyQty);
                DetailGrid.Columns.Remove(col_TodaySellQty);
                DetailGrid.Columns.Remove(col_TodayDDelta_detail);
                DetailGrid.Columns.Remove(col_TodayDTheta_detail);
                DetailGrid.Columns.Remove(col_TodayDVega_detail);
                DetailGrid.Columns.Remove(col_TodayPctDGamma_detail);
                DetailGrid.Columns.Remove(col_PositionGamma);
                DetailGrid.Columns.Remove(col_GTRatio);
                DetailGrid.Columns.Remove(col_LongGTRatio);
                DetailGrid.Columns.Remove(col_ShortGTRatio);
                DetailGrid.Columns.Remove(col_TodayQty);

                #endregion
            }


            // The channel is resolved only when none is assigned yet. The subtitle is refreshed at
            // this point only if the first load has already happened.
            if (channel == Guid.Empty)
            {
                SetChannelId(Predefine.Utilities.ExtensionMethods.TryGetChannel(this));

                if (_FirstLoaded)
                    viewModel.setSubTitle();
            }

            SetSettingItem();
            // The key includes the MDI window's hash code, so the merge check applies to this
            // window only.
            I4Framework.Func.SendMessage(this, MessageType.CheckSymbolPickerMerge, this.isMergeTab, "CheckSymbolPickerMerge_" + this.mdiWindow.GetHashCode());
            _IsLoaded = true;
            viewModel.SetLoaded(_IsLoaded);

            // For PositionType.All, TotalGrid_total is hidden and the space is split 0.4 to 0.6 in
            // star units. For example, a 500-pixel area gives about 200 pixels to the totals and
            // 300 to the details. The first TotalGrid column is also hidden with zero width.
            if (m_PositionType == PositionType.All)
            {
                viewModel.InitUI();
                viewModel.setSubTitle();
                row_total1.Height = new GridLength(1, GridUnitType.Auto);
                TotalGrid_total.Visibility = Visibility.Collapsed;
                row_total2.Height = new GridLength(1, GridUnitType.Star);
                row_total.Height = new GridLength(0.4, GridUnitType.Star);
                row_detail.Height = new GridLength(0.6, GridUnitType.Star);

                viewBox_min_max_button.Visibility = Visibility.Collapsed;
                TotalGrid.Columns[0].Visibility = Visibility.Collapsed;
                TotalGrid.Columns[0].Width = new DataGridLength(0);
            }

            // The lookup is posted to run later, and any exception is logged. Because of the null
            // checks, the ScrollChanged handler is attached to scrollViewer1 only once, and only
            // TotalGrid's scrolling is watched.
            sync.Post(_ => {
                try
                {
                    if (scrollViewer1 == null)
                    {
                        scrollViewer1 = GetScrollViewer(TotalGrid);
                        if (scrollViewer1 != null)
                            scrollViewer1.ScrollChanged += ScrollViewer1_ScrollChanged;
                    }
                    if (scrollViewer2 == null)
                        scrollViewer2 = GetScrollViewer(TotalGrid_total);
                }
                catch (Exception ex)
                {
                    TCoreAPI.Logger.Exception(this, ex);
                }
            }, null);



            // ContextIdle priority runs this after higher-priority dispatcher work such as layout
            // and rendering. Column settings are restored in order: total, subtotal, detail, then
            // M.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() => {                
                RestoreTColumnSetting();
                RestoreSubTColumnSetting();
                RestoreColumnSetting();
                RestoreMColumnSetting();
            }));

        }

        private void ScrollViewer1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // Only horizontal movement is copied; vertical scrolling of TotalGrid is ignored.
                if (e.HorizontalChange != 0)
                {
                    ScrollViewer scrollViewer = sender as ScrollViewer;
                    Scroll(scrollViewer);
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }

        }

        /// <summary>
        /// Copies the horizontal offset to TotalGrid_total. It does nothing if that viewer was
        /// never found or has nothing to scroll, as when the grid is collapsed in All mode. For
        /// example, scrolling TotalGrid to offset 120 moves scrollViewer2 to 120 unless it is
        /// already there.
        /// </summary>
        public void Scroll(ScrollViewer changedScrollViewer)
        {
            try
            {
                //如果scrollViewer2為null，不執行
                if (scrollViewer2 == null)
                    return;

                if (scrollViewer2.ScrollableWidth == 0)
                    return;

                if (scrollViewer2.HorizontalOffset != changedScrollViewer.HorizontalOffset)
                {
                    scrollViewer2.ScrollToHorizontalOffset(changedScrollViewer.HorizontalOffset);
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }

        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found. Once a
        /// recursive call finds one, the loop condition stops the search. It returns null for a
        /// null element or when no ScrollViewer exists below it, and a child that is not a
        /// UIElement is searched as null.
        /// </summary>
        public ScrollViewer GetScrollViewer(UIElement element)
        {
            if (element == null)
                return null;

            ScrollViewer retour = null;

            for (int i = 0; (i < VisualTreeHelper.GetChildrenCount(element)) && (retour == null); i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                {
                    retour = (ScrollViewer)(VisualTreeHelper.GetChild(element, i));
                }
                else
                {
                    retour = GetScrollViewer((VisualTreeHelper.GetChild(element, i) as UIElement));
                }
            }
            return retour;
        }
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The hash code in the log line tells apart several instances of this control.
            PositionTrackerModule.WriteLog("[Unload] [" + this.GetHashCode().ToString() + "] ", (int)NLoggerLevel.Info);

            // Only the loaded state changes here; handlers and cached scroll viewers stay in place
            // for the next load.
            _IsLoaded = false;
            viewModel.SetLoaded(_IsLoaded);

        }
    }
}
