/*
 * Tracks widget open, close and action events and reports them as compact JSON usage records, and
 * also handles menu, popup and scroll events plus the snapping edges used to align detached
 * windows. SendProfileData is the single entry point: it queues a tuple and starts or resumes a
 * Worker_SendProfileData, and DequeueSendProfileData drains that queue. While draining, the static
 * dict_hashCode_controlName map of widget hash to control name is updated, so an open (status 1)
 * must be processed before later action reports (status -1) for the same widget can be resolved by
 * OnSendStatisticsData. The two alignment methods either rebuild their edge caches from live
 * windows, working areas and the window-position file, or answer from the cached lists alone.
 */
using CommonControl;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Modularity;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml;
using TCoreAPI;
using TCoreService;
using TCQuoteWrapperAPILib;
using WidgetsContainer.ViewModels;
using WPF.MDI;
using Path = System.IO.Path;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Interfaces.Infrastructure;
using ChartSetting;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// Interaction logic for WidgetsContainerControl.xaml
    /// </summary>
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Queues one report and makes sure a worker will drain it; the worker is created and
        /// started on the first call and only resumed afterwards. Status 1 is open, 0 is close and
        /// -1 is an action report. Any exception is swallowed, so a failed enqueue or start is
        /// silently lost.
        /// </summary>
        private static void SendProfileData(int status, string controlName, int widgetHashCode, string action = "")
        {
            try
            {
                var addToQueue = new Tuple<int, string, int, string>(status, controlName, widgetHashCode, action);
                sendProfileDataQueue.Enqueue(addToQueue);

                if(worker_SendProfileData == null)
                {
                    worker_SendProfileData = new Worker_SendProfileData();
                    worker_SendProfileData.Start();
                }
                else
                {
                    worker_SendProfileData.Resume();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Handles an action report given as a Tuple of widget hash and comma-separated action
        /// text. Anything that is not that tuple type, or a hash with no recorded control name, is
        /// ignored, so actions are only reported for widgets whose open was already processed.
        /// </summary>
        private void OnSendStatisticsData(Object obj)
        {
            var tuple_data = obj as Tuple<int, string>;

            if (tuple_data != null)
            {
                var widgetHashCode = tuple_data.Item1;
                var action = tuple_data.Item2;

                string contorlName;
                if (dict_hashCode_controlName.TryGetValue(widgetHashCode, out contorlName))
                {
                    SendProfileData(-1, contorlName, widgetHashCode, action);
                }
            }
        }

        /// <summary>
        /// 按照順序將暫緩送給 HKeyFront 的工作送出
        /// </summary>
        public static void DequeueSendProfileData()
        {
            // The whole drain loop sits in one try block, so an exception on one entry ends this
            // call and leaves later entries in the queue for the next call.
            try
            {
                // Runs until TryDequeue fails, which includes entries added during the loop
                // itself, such as the close entries queued for the container below.
                while (true)
                {
                    Tuple<int, string, int, string> sendData_tuple = null;
                    var isSuccess = sendProfileDataQueue.TryDequeue(out sendData_tuple);

                    if (!isSuccess) break;

                    var status = sendData_tuple.Item1;
                    var contorlName = sendData_tuple.Item2;
                    var widgetHashCode = sendData_tuple.Item3;
                    var action = sendData_tuple.Item4;

                    // Returns rather than skipping, so any entries still queued behind a nameless
                    // one wait for the next call.
                    if (String.IsNullOrEmpty(contorlName)) return;

                    // A close of the container itself fans out into a close report for each
                    // tracked widget; these are queued and then handled by this same loop, which
                    // removes each one from the map. The container's own entry still continues
                    // below and is reported with its own hash.
                    if (contorlName == nameof(WidgetsContainerControl))
                    {
                        if(status == 0)
                        {
                            // Close主視窗
                            var copy = dict_hashCode_controlName.Keys.ToList().Cast<int>(); // Cast用途是return IEnumerable<int>型態，否則type會變成object
                            foreach (var hashCode in copy)
                            {
                                SendProfileData(0, dict_hashCode_controlName[hashCode], hashCode, action);
                            }
                        }
                    }
                    else if (status == 1)
                    {
                        // Map entries store the bare control name; the start-up parameter is
                        // appended further down only to the reported page id, never to the stored
                        // value.
                        dict_hashCode_controlName[widgetHashCode] = contorlName;
                    }
                    else if (status == 0)
                    {
                        dict_hashCode_controlName.Remove(widgetHashCode);
                    }

                    string startUpParam;
                    if (dict_hashCode_startUpParam.TryGetValue(widgetHashCode, out startUpParam)
                        && (!String.IsNullOrEmpty(startUpParam)))
                    {
                        // Example: control "Chart" with start-up parameter "_A" gives page_id
                        // "Chart_A".
                        contorlName += startUpParam;
                    }

                    var jsonObj = new JObject();
                    var mainWin = thisWindow.GetHashCode();
                    // Session ids combine the main window hash and the widget hash, for example
                    // main window 123 and widget 456 give "M2_123_456", so the open, action and
                    // close reports of one widget share the same session id.
                    jsonObj["session_id"] = (($"M2_{mainWin}_") + widgetHashCode).ToString();
                    jsonObj["page_id"] = contorlName;
                    jsonObj["p_id"] = CurrentProcessId;

                    // Close maps to "leave" and open to "enter"; action reports (-1) and any other
                    // status send an empty item_id.
                    switch (status)
                    {
                        case 0: // Close
                            jsonObj["item_id"] = "leave";
                            break;
                        case 1: // Open
                            jsonObj["item_id"] = "enter";
                            break;
                        case -1: // 統計屬性搜尋條件動作;
                            jsonObj["item_id"] = "";
                            break;
                        default:
                            jsonObj["item_id"] = "";
                            break;
                    }

                    if (!String.IsNullOrEmpty(action)) // 統計細項
                    {
                        // Example: action "period,indicator" becomes the JSON array
                        // ["period","indicator"]. No trimming is done, so spaces after commas stay
                        // in the items.
                        var actions = action.Split(',');

                        var actionList = new JArray();

                        foreach (var a in actions)
                        {
                            actionList.Add(a);
                        }

                        jsonObj["action"] = actionList;
                    }

                    // Formatting.None keeps the JSON on one line, which is also the form written
                    // to the debug log.
                    var jsondata = jsonObj.ToString(Newtonsoft.Json.Formatting.None);

                    CommonLogs.Debug($"[SendProfileData] {ProfileKey} 5 {jsondata}");

                    //發送統計報表事件
                    _quoteService.SetUserConfig(ProfileKey, 5, jsondata);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Closes whichever popup raised the event as soon as a mouse button is released inside it.
        /// </summary>
        private void popup_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            (sender as Popup).IsOpen = false;
        }

        /// <summary>
        /// Behaves like a radio group: all four RTD items are unchecked and then only the clicked
        /// one is checked. A tag of "0" turns RTD off; any other tag is published as the
        /// RTDThrottleInterval value and then passed on as the interval.
        /// </summary>
        private void menuItem_rtd_Click(object sender, RoutedEventArgs e)
        {
            menuItem_rtd_disable.IsChecked = false;
            menuItem_rtd_500.IsChecked = false;
            menuItem_rtd_1000.IsChecked = false;
            menuItem_rtd_3000.IsChecked = false;

            (sender as MenuItem).IsChecked = true;
            var my_menu_item = sender as MenuItem;
            var tag = my_menu_item.Tag.ToString();
            var header = my_menu_item.Header.ToString();

            CommonLogs.Debug($"[menuItem_rtd_Click] tag={tag}");

            if (tag == "0")
            {
                btn_rtd.Style = this.Resources["ImageRTDStyle_off2"] as Style;
                rtd_status = false;
                SetRTDToTCore(0);
            }
            else
            {
                btn_rtd.Style = this.Resources["ImageRTDStyle_on2"] as Style;

                var json = new JObject();
                json["Key"] = "RTDThrottleInterval";
                json["Value"] = tag;
                object result = null;
                // The tag text itself is published as the value, before it is parsed to a number
                // below.
                ConnectChecker.QuoteAPI.TopicPublish("App_SetAppGlobalPermanentData", 0, json.ToString(Newtonsoft.Json.Formatting.None), ref result);

                var a = new DialogWindow(false);
                a.btn_no.Visibility = Visibility.Collapsed;
                a.Owner = Application.Current.MainWindow;
                a.txtBlock1.Text = $"{header}{Environment.NewLine}{I4Framework.Func.GetResource("MenuBar.RTD.Message", "Excel需重启才生效，WPS需在关闭状态才生效，若没有变更成功，请确认关闭WPS后重新设定")}";

                // Topmost is turned off for all windows while the modal message is open and turned
                // back on once it is closed.
                Common.SetAllWindowTopmostStatus(false);
                a.ShowDialog();
                Common.SetAllWindowTopmostStatus(true);

                int time;
                // If the tag is not a whole number, time stays 0, yet rtd_status is still set to
                // true and the on style stays applied.
                int.TryParse(tag, out time);
                rtd_status = true;
                SetRTDToTCore(time);
            }
        }

        /// <summary>
        /// This and the handlers below only publish a topic with an empty payload, and do nothing
        /// when no quote service is set.
        /// </summary>
        private void MCgo_Click(object sender, MouseButtonEventArgs e)
        {
            // 需要通知 tviewerframework 做呼叫程式
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowMCgo", 0, "");
            }
        }

        private void AdjustedPriceSetting_Click(object sender, MouseButtonEventArgs e)
        {
            // 需要通知 tviewerframework 做呼叫程式
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowAdjustedPriceSetting", 0, "");
            }
        }

        private void AlertTopic_Click(object sender, MouseButtonEventArgs e)
        {
            // 需要通知 tviewerframework 做呼叫程式
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_AlertTopic", 0, "");
            }
        }

        private void ChangeHot_Click(object sender, MouseButtonEventArgs e)
        {
            // 需要通知 tviewerframework 做呼叫程式
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ChangeHot", 0, "");
            }
        }

        private void ReportMonitorSetting_Click(object sender, MouseButtonEventArgs e)
        {
            // 需要通知 tviewerframework 做呼叫程式
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowReportMonitorSettingWindow", 0, "");
            }
        }

        /// <summary>
        /// A window that is null or no longer loaded, for example after it was closed, is replaced
        /// with a new one; a loaded window is reused and has its settings reloaded. Activate then
        /// brings it to the front in either case.
        /// </summary>
        private void SystemMonitorSetting_Click(object sender, MouseButtonEventArgs e)
        {
            if (systemMonitorWin == null || !systemMonitorWin.IsLoaded)
            {
                systemMonitorWin = new SystemMonitorSettingWindow();
            }
            else
            {
                systemMonitorWin.LoadSettings();
            }

            systemMonitorWin.Show();
            systemMonitorWin.Activate();
        }

        /// <summary>
        /// Linear scan for the value nearest to number. Because the set is ascending and only a
        /// strictly smaller distance replaces the result, a tie keeps the lower value: set {100,
        /// 300} and number 200 give 100. An empty set returns double.MaxValue. Example: set {0,
        /// 300, 800} and number 290 give 300.
        /// </summary>
        private static double FindCloset(SortedSet<double> set, double number)
        {
            double result = double.MaxValue;
            double delta = double.MaxValue;

            foreach (double key in set)
            {
                if (Math.Abs(number - key) < delta)
                {
                    result = key;
                    delta = Math.Abs(number - key);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the nearest horizontal edge (a top or bottom y value) for snapping. With
        /// needReadFile false it answers only from the cached list_alignmentHeightList. With true
        /// it clears that cache and collects edges from other detached windows, the working areas
        /// and the position file; working-area and file edges are written back into the cache, but
        /// detached-window edges are not, so later cached calls do not see them.
        /// </summary>
        private double GetDetachWindowHorizontalCloset(double number, bool needReadFile)
        {
            SortedSet<double> set = new SortedSet<double>();

            if (needReadFile)
            {
                list_alignmentHeightList.Clear();
            }
            else
            {
                foreach (var item in list_alignmentHeightList)
                {
                    set.Add(item);
                }

                return FindCloset(set, number);
            }

            // 1 邊界 Top,Bottom
            var ignoreWindow = Window.GetWindow(this);

            // The window that hosts this control is skipped so that it does not snap to its own
            // edges.
            foreach (DetachWindow item in PART_MdiContainer.list_detach_window)
            {
                if (item != ignoreWindow)
                {
                    set.Add(item.Top);
                    set.Add(item.Top + item.ActualHeight);
                }
            }

            // Called before list_workingArea_v is read so the vertical working-area values are
            // current.
            GetAllWorkingArea();

            foreach (var item in list_workingArea_v)
            {
                set.Add(item);

                if (!list_alignmentHeightList.Contains(item))
                {
                    list_alignmentHeightList.Add(item);
                }
            }

            // 2 檔案 Top,Bottom
            try
            {
                if (needReadFile)
                {
                    int hash = 0;
                    hash = GetHashCode();

                    string ignore_key = hash.ToString();

                    // Each file entry has the form "key=top,bottom,left,right", for example
                    // "12345=100,400,50,650"; this method reads the first two fields. Only
                    // sections listed in list_process_exist_section are read, and the entry whose
                    // key equals this control's hash code is skipped.
                    if (File.Exists(win_position_file))
                    {
                        var win_config_sections = Util.ReadSections(win_position_file);

                        if (win_config_sections != null)
                        {
                            foreach (var section in win_config_sections)
                            {
                                var win_config_keys = Util.ReadKeys(section, win_position_file);

                                if (win_config_keys != null && win_config_keys.Length > 0)
                                {
                                    if (list_process_exist_section.Contains(section))
                                    {
                                        var win_config_key_values = Util.ReadKeyValuePairs(section, win_position_file);

                                        if (win_config_key_values != null)
                                        {
                                            foreach (var key_value in win_config_key_values)
                                            {
                                                if (key_value.Split('=')[0] != ignore_key)
                                                {
                                                    var win_position = key_value.Split('=')[1].Split(',');

                                                    string top = win_position[0];
                                                    string bottom = win_position[1];

                                                    double doubleValue;

                                                    // Values that fail to parse are skipped one at a
                                                    // time, so a bad top still lets a valid bottom be
                                                    // used. Any other exception, such as an entry with
                                                    // too few fields, is swallowed and ends the file
                                                    // scan, and the result then comes from whatever
                                                    // edges were collected before it.
                                                    if (double.TryParse(top, out doubleValue))
                                                    {
                                                        set.Add(doubleValue);

                                                        if (!list_alignmentHeightList.Contains(doubleValue))
                                                        {
                                                            list_alignmentHeightList.Add(doubleValue);
                                                        }
                                                    }

                                                    if (double.TryParse(bottom, out doubleValue))
                                                    {
                                                        set.Add(doubleValue);

                                                        if (!list_alignmentHeightList.Contains(doubleValue))
                                                        {
                                                            list_alignmentHeightList.Add(doubleValue);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (var item in list_alignmentHeightList)
                    {
                        set.Add(item);
                    }
                }
            }
            catch (Exception)
            {
            }

            return FindCloset(set, number);
        }

        /// <summary>
        /// Same flow as the horizontal version but for vertical edges (left and right x values),
        /// using list_alignmentWidthList as the cache and list_workingArea_h for the working areas;
        /// detached-window edges again stay out of the cache.
        /// </summary>
        private double GetDetachWindowVerticalCloset(double number, bool needReadFile)
        {
            SortedSet<double> set = new SortedSet<double>();

            if (needReadFile)
            {
                list_alignmentWidthList.Clear();
            }
            else
            {
                foreach (var item in list_alignmentWidthList)
                {
                    set.Add(item);
                }

                return FindCloset(set, number);
            }

            // 1 邊界 Left,Right
            var ignoreWindow = Window.GetWindow(this); // DetachWindow

            foreach (DetachWindow item in PART_MdiContainer.list_detach_window)
            {
                if (item != ignoreWindow)
                {
                    set.Add(item.Left);
                    set.Add(item.Left + item.ActualWidth);
                }
            }

            // Called before list_workingArea_h is read so the horizontal working-area values are
            // current.
            GetAllWorkingArea();

            foreach (var item in list_workingArea_h)
            {
                set.Add(item);

                if (!list_alignmentWidthList.Contains(item))
                {
                    list_alignmentWidthList.Add(item);
                }
            }

            // 2 檔案 Left,Right
            try
            {
                if (needReadFile)
                {
                    int hash = 0;
                    hash = GetHashCode();

                    string ignore_key = hash.ToString();

                    if (File.Exists(win_position_file))
                    {
                        var win_config_sections = Util.ReadSections(win_position_file);

                        if (win_config_sections != null)
                        {
                            foreach (var section in win_config_sections)
                            {
                                var win_config_keys = Util.ReadKeys(section, win_position_file);

                                if (win_config_keys != null && win_config_keys.Length > 0)
                                {
                                    if (list_process_exist_section.Contains(section))
                                    {
                                        var win_config_key_values = Util.ReadKeyValuePairs(section, win_position_file);

                                        if (win_config_key_values != null)
                                        {
                                            foreach (var key_value in win_config_key_values)
                                            {
                                                if (key_value.Split('=')[0] != ignore_key)
                                                {
                                                    var win_position = key_value.Split('=')[1].Split(',');

                                                    // Left and right are the third and fourth fields of
                                                    // "key=top,bottom,left,right", for example 50 and
                                                    // 650 in "12345=100,400,50,650". An entry with fewer
                                                    // fields throws here and the exception ends the
                                                    // whole scan.
                                                    string left = win_position[2];
                                                    string right = win_position[3];

                                                    double doubleValue;

                                                    if (double.TryParse(left, out doubleValue))
                                                    {
                                                        set.Add(doubleValue);

                                                        if (!list_alignmentWidthList.Contains(doubleValue))
                                                        {
                                                            list_alignmentWidthList.Add(doubleValue);
                                                        }
                                                    }

                                                    if (double.TryParse(right, out doubleValue))
                                                    {
                                                        set.Add(doubleValue);

                                                        if (!list_alignmentWidthList.Contains(doubleValue))
                                                        {
                                                            list_alignmentWidthList.Add(doubleValue);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (var item in list_alignmentWidthList)
                    {
                        set.Add(item);
                    }
                }
            }
            catch (Exception)
            {
            }

            // An empty set at this point, with no other windows, no working areas and no usable
            // file entries, gives double.MaxValue.
            return FindCloset(set, number);
        }

        /// <summary>
        /// Turns the mouse wheel into horizontal scrolling of the opened-widget bar and marks the
        /// event handled so it is not passed on. Delta is subtracted, so a wheel-up of 120 moves
        /// the offset 120 units left.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (scrollViewer_opendWidget != null)
            {
                e.Handled = true;
                scrollViewer_opendWidget.ScrollToHorizontalOffset(scrollViewer_opendWidget.HorizontalOffset - e.Delta);
            }
        }

        /// <summary>
        /// Scrolls the bar left by a fixed 100 units per click; offsets below zero are handled by
        /// ScrollViewer.
        /// </summary>
        private void rpbtn_Left_Click(object sender, RoutedEventArgs e)
        {
            if (scrollViewer_opendWidget != null)
            {
                scrollViewer_opendWidget.ScrollToHorizontalOffset(scrollViewer_opendWidget.HorizontalOffset - 100);
            }
        }

        /// <summary>
        /// Scrolls the bar right by a fixed 100 units per click.
        /// </summary>
        private void rpbtn_Right_Click(object sender, RoutedEventArgs e)
        {
            if (scrollViewer_opendWidget != null)
            {
                scrollViewer_opendWidget.ScrollToHorizontalOffset(scrollViewer_opendWidget.HorizontalOffset + 100);
            }
        }

        /// <summary>
        /// Shows the left and right repeat buttons exactly when the viewer shows its horizontal
        /// scroll bar, which it does when the opened widgets are wider than the visible area. It
        /// reads scrollViewer_opendWidget directly rather than the event sender.
        /// </summary>
        private void scrollViewer_opendWidget_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (stackPanel_repeatBtn != null)
            {
                stackPanel_repeatBtn.Visibility = scrollViewer_opendWidget.ComputedHorizontalScrollBarVisibility;
            }
        }
    }
}
