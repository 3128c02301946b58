/*
 * Code-behind for the filter dialog. In the constructor it localizes two labels from application
 * resources. On load it sets the "all" checkbox to match the item selections, and when the
 * notification asks for time filtering it hides the item grid and shows two time pickers. Checkbox
 * and picker events write straight into the view model's notification, so those edits stay even if
 * the dialog is cancelled. The two picker handlers keep start no later than end by pulling back
 * whichever value crossed the other.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Puzzle.Predefine.Notifications.Views
{
    /// <summary>
    /// FilterDialogConfirm.xaml 的交互逻辑
    /// </summary>
    public partial class FilterDialogConfirm : UserControl
    {
        private ViewModels.FilterDialogConfirmViewModel viewModel = null;
        public FilterDialogConfirm()
        {
            InitializeComponent();

            // The DataContext is read once, right after InitializeComponent. Every later handler
            // uses this cached reference, so it must already be a FilterDialogConfirmViewModel at
            // this point.
            this.viewModel = this.DataContext as ViewModels.FilterDialogConfirmViewModel;

            try
            {
                // These Chinese defaults are used when a resource key is absent or maps to null.
                string strStartTime = "开始时间";
                string strEndTime = "结束时间";
                // The key is checked with Contains first because FindResource throws when the key
                // cannot be found.
                if (Application.Current.Resources.Contains("FilterDialogConfirm.StartTime"))
                {
                    var dicItem = Application.Current.FindResource("FilterDialogConfirm.StartTime");
                    if (dicItem != null)
                    {
                        strStartTime = dicItem.ToString();
                    }
                }
                if (Application.Current.Resources.Contains("FilterDialogConfirm.EndTime"))
                {
                    var dicItem = Application.Current.FindResource("FilterDialogConfirm.EndTime");
                    if (dicItem != null)
                    {
                        strEndTime = dicItem.ToString();
                    }
                }

                this.text_StartTime.Text = strStartTime;
                this.text_EndTime.Text = strEndTime;
            }
            catch (Exception ex)
            {
                // A failure here is only traced, and the labels keep whatever text the XAML gave
                // them.
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// This reads viewModel.notification directly, so Notification must have been set to a
        /// FilterDialogConfirmNotification before the control loads.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //初始化Check状态
            this.UpdateAllCheckedStatus();
            //修改背景色
            this.Background = this.dataGrid.Background;

            try
            {
                var win = System.Windows.Window.GetWindow(this);
                if (win != null)
                {
                    // ToolWindow gives the host window a thin title bar without minimize or
                    // maximize buttons.
                    win.WindowStyle = WindowStyle.ToolWindow;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }

            //如果是时间过滤模式
            if (viewModel.notification.FilterType == 1)
            {
                // Time filtering applies only when FilterType is 1; any other value keeps the
                // XAML's default layout with the item grid. Hidden still reserves the elements'
                // layout space, which Collapsed would not.
                this.checkBox_selectAll.Visibility = Visibility.Hidden;
                this.grid_time.Visibility = Visibility.Visible;
                this.dataGrid.Visibility = Visibility.Hidden;

                this.timePicker_startTime.Value = viewModel.notification.StartTime;
                this.timePicker_endTime.Value = viewModel.notification.EndTime;

                // The pickers are loaded before the filter checkbox. Their ValueChanged handlers
                // may fire here and write these same values back.
                this.checkBox_filterTime.IsChecked = viewModel.notification.EnableFilterTime;
            }
        }

        /// <summary>
        /// Derives the tri-state "all" checkbox from the items. For example, flags [true, false]
        /// clear both markers and give null (indeterminate), [true, true] gives true, and [false,
        /// false] gives false.
        /// </summary>
        private void UpdateAllCheckedStatus()
        {
            bool isAllChecked = true;
            bool isAllNotChecked = true;

            //全不选
            if (viewModel.notification.AllItems.Count == 0)
            {
                // An empty list counts as nothing selected, so the checkbox shows false rather
                // than true.
                isAllChecked = false;
                isAllNotChecked = true;
            }
            else
            {
                foreach (var item in viewModel.notification.AllItems)
                {
                    if (item.IsSelected == false)
                    {
                        isAllChecked = false;
                    }
                    //只要存在true
                    if (item.IsSelected == true)
                    {
                        isAllNotChecked = false;
                    }
                }
            }

            if (isAllChecked)
            {
                viewModel.SelectAllChecked = true;
            }
            else
            {
                if (isAllNotChecked)
                {
                    viewModel.SelectAllChecked = false;
                }
                else
                {
                    viewModel.SelectAllChecked = null;
                }
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Each click on an item checkbox recomputes the "all" state from scratch.
            this.UpdateAllCheckedStatus();
        }

        private void checkBox_filterTime_Click(object sender, RoutedEventArgs e)
        {
            // The flag is written into the notification right away, so Cancel does not undo it.
            viewModel.notification.EnableFilterTime = this.checkBox_filterTime.IsChecked.Value;
        }

        private void timePicker_startTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // If the picker is cleared, .Value throws, and the empty catch leaves the
                // notification unchanged. Example: with end at 09:00, picking 10:00 as start pulls
                // start back to 09:00 and resets the picker. That reset may raise this handler
                // again, and the second pass finds start equal to end and stops.
                viewModel.notification.StartTime = this.timePicker_startTime.Value.Value;
                if (viewModel.notification.StartTime > viewModel.notification.EndTime)
                {
                    viewModel.notification.StartTime = viewModel.notification.EndTime;
                    this.timePicker_startTime.Value = viewModel.notification.StartTime;
                }
            }
            catch
            {
            }
        }

        private void timePicker_endTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // This mirrors the start handler. An end earlier than start is raised to equal
                // start, and a cleared picker is ignored.
                viewModel.notification.EndTime = this.timePicker_endTime.Value.Value;
                if (viewModel.notification.EndTime < viewModel.notification.StartTime)
                {
                    viewModel.notification.EndTime = viewModel.notification.StartTime;
                    this.timePicker_endTime.Value = viewModel.notification.EndTime;
                }
            }
            catch
            {
            }
        }
    }
}
