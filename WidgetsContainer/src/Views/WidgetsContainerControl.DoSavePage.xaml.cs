/*
 * Writes the current page layout to a named configuration file: the host window's placement and
 * state, each visible docked MDI child with its tab items, each detached window, and the
 * container's size and screen scale. DoSavePage first checks the name and the isLayoutLoadedOK
 * flag. It then queues all collection work as one operation on the control's Dispatcher and waits
 * for it, so every read of WPF elements happens on the UI thread and the call returns only after
 * the save attempt ends. Per-tab strings come from widget interfaces, with fallbacks to
 * dictionaries the control keeps, keyed by objects or hash codes. An exception inside the queued
 * work is logged and stops the remaining steps.
 */
namespace WidgetsContainer.Views
{
    using I4Framework;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Puzzle.Interfaces.Infrastructure;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Domains.Menu;
    using Puzzle.Predefine.Domains.Services.Quote;
    using Puzzle.Predefine.Interfaces;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using WidgetsContainer.ViewModels;
    using WPF.MDI;
    using Application = System.Windows.Application;
    using Clipboard = System.Windows.Clipboard;
    using KeyEventArgs = System.Windows.Input.KeyEventArgs;
    using MessageBox = System.Windows.MessageBox;
    using Mouse = System.Windows.Input.Mouse;
    using Point = System.Windows.Point;
    using TextBox = System.Windows.Controls.TextBox;
    using UserControl = System.Windows.Controls.UserControl;

    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        ///儲存目前頁面設定
        /// </summary>
        private void DoSavePage(string page_name)
        {
            // The log line runs before the guards, so even calls that are rejected leave a trace
            // with the page name and the load flag.
            CommonLogs.Debug(this, "[DoSavePage] page_name=" + page_name + " isLayoutLoadedOK=" + isLayoutLoadedOK);
            // A null or empty name ends the call before anything is queued: nothing is saved and
            // no title changes.
            if (string.IsNullOrEmpty(page_name)) return;

            // Until the layout has finished loading, the call is dropped. Otherwise whatever
            // partial set of windows existed at that moment would be written over the page file.
            if (!isLayoutLoadedOK) return;

            // All the work runs as one dispatcher operation at Normal priority. The trailing Wait
            // blocks the caller until that operation has finished, so DoSavePage behaves
            // synchronously for callers on other threads. Every WPF property read still happens on
            // the thread that owns the elements.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // One try covers the whole collection and write. Any exception, such as one from a
                // widget's data or from the config store, is logged at the end and skips the rest
                // of the steps, including the file write and the title update if it comes before
                // them.
                try
                {
                    // The field is updated inside the queued work, so it changes only once the
                    // save actually runs. It is used as the file name suffix and as the WindowName
                    // stored below.
                    pageName = page_name;

                    // settings gathers everything for one page. The loops below append one
                    // MdiChildSetting per saved window to its LayoutSettingCollection.
                    MdiContainerSettings settings = new MdiContainerSettings { FileName = pageName };

                    // When MiniMode is 1, the stored size comes from MainWindow_Height and
                    // MainWindow_Width instead of the window's current Height and Width. The
                    // position is still read live from Left and Top.
                    if (MiniMode == 1)
                    {
                        settings.X = thisWindow.Left;
                        settings.Y = thisWindow.Top;
                        settings.Height = MainWindow_Height;
                        settings.Width = MainWindow_Width;
                        CommonLogs.Debug(this, "[DoSavePage] 1 settings.Height(" + settings.Height + ")");
                        CommonLogs.Debug(this, "[DoSavePage] 1 settings.Width(" + settings.Width + ")");
                    }
                    else
                    {
                        // Position is saved in either case. Size is saved only for a window that
                        // is not maximized, so a maximized host leaves Height and Width in
                        // settings untouched.
                        settings.X = thisWindow.Left;
                        settings.Y = thisWindow.Top;
                        if (thisWindow.WindowState != WindowState.Maximized)
                        {
                            settings.Height = thisWindow.Height;
                            settings.Width = thisWindow.Width;
                            CommonLogs.Debug(this, "[DoSavePage] 2 settings.Height(" + settings.Height + ")");
                            CommonLogs.Debug(this, "[DoSavePage] 2 settings.Width(" + settings.Width + ")");
                        }
                    }
                    // The window state follows the same split. In MiniMode 1 the state kept in
                    // previous_windowState is saved; otherwise the live WindowState is saved,
                    // which may be Maximized or Minimized.
                    if (MiniMode == 1)
                    {
                        settings.WindowState = previous_windowState;
                        CommonLogs.Debug(this, "[DoSavePage] 1 settings.WindowState(" + settings.WindowState + ")");
                    }
                    else
                    {
                        settings.WindowState = thisWindow.WindowState;
                        CommonLogs.Debug(this, "[DoSavePage] 2 settings.WindowState(" + settings.WindowState + ")");
                    }

                    //儲存MdiChild區域
                    if (PART_MdiContainer.Children.Count > 0)
                    {
                        // Children are copied into a new list, so the sorting and appending below
                        // do not touch the container's own collection.
                        List<MdiChild> list = PART_MdiContainer.Children.ToList();
                        // Sorting by ascending ZIndex puts the back-most window first, so the
                        // zindex counter below numbers saved windows 0, 1, 2 in stacking order.
                        // List.Sort is not stable, so windows with equal ZIndex may come out in
                        // either order.
                        list.Sort(delegate (MdiChild x, MdiChild y) {
                            return Panel.GetZIndex(x).CompareTo(Panel.GetZIndex(y));
                        });

                        // zindex counts only windows actually written, so skipped windows leave no
                        // gaps. For example, with three children where the middle one is
                        // collapsed, the saved Z values are 0 and 1.
                        int zindex = 0;
                        //把群組(Grouping)的item也加到list中
                        List<MdiChild> list_grouping = new List<MdiChild>();
                        // First pass: for each grouping window that has a container attached, its
                        // inner children are collected, so windows living inside a group are saved
                        // as their own entries too.
                        foreach (MdiChild win in list)
                        {
                            //群組的item也加到儲存區中
                            if (win.Grouping && win.AddGroupingContainerFrameworkElement != null)
                            {
                                // Only an AddGroupingContainerFrameworkElement that is an
                                // MdiContainer contributes members; an element of any other type
                                // is ignored here.
                                var container = win.AddGroupingContainerFrameworkElement as MdiContainer;
                                if (container != null)
                                {
                                    foreach (MdiChild itemWin in container.Children)
                                    {
                                        list_grouping.Add(itemWin);
                                    }
                                }
                            }
                        }
                        // Group members are appended after the sorted top-level windows and are
                        // not sorted themselves, so they get Z values after every top-level
                        // window.
                        list.AddRange(list_grouping);

                        double scale = Common.GetScreenScale1();

                        // Second pass, over top-level windows plus group members. Each one either
                        // becomes one MdiChildSetting or is skipped.
                        foreach (MdiChild win in list)
                        {
                            // Hidden windows, whether collapsed or fully transparent, are skipped.
                            // A minimized window is kept even when hidden, so minimized windows
                            // survive a save.
                            if (win.WindowState != WindowState.Minimized &&
                                (win.Visibility == Visibility.Collapsed ||
                                win.Opacity == 0))
                                continue;

                            // Windows tracked in list_flashOrderBox or list_flashOrderBox_detach
                            // are never written to the page.
                            if (list_flashOrderBox.Contains(win) || list_flashOrderBox_detach.Contains(win))
                                continue;

                            //把tab群組(上方的tag導覽列)的也儲存
                            if (win.Grouping)
                            {
                                // A grouping window stores only its frame: position, size, state,
                                // Topmost, title hiding and original dimensions. MenuContextList
                                // is null because the windows it holds are written as their own
                                // entries through list_grouping.
                                var layoutSetting = new MdiChildSetting();
                                layoutSetting.X = win.Position.X;
                                layoutSetting.Y = win.Position.Y;
                                layoutSetting.Z = zindex;
                                layoutSetting.Width = win.ActualWidth;
                                layoutSetting.Height = win.ActualHeight;
                                layoutSetting.MenuContextList = null;
                                layoutSetting.WindowState = win.WindowState;
                                layoutSetting.Topmost = win.Topmost;
                                layoutSetting.AutoHideTitle = win.AutoHideTitle;
                                // originalDimension is copied as is. Docked entries get no scale
                                // division, unlike the detached branch below.
                                layoutSetting.OriginalX = win.originalDimension.X;
                                layoutSetting.OriginalY = win.originalDimension.Y;
                                layoutSetting.OriginalHeight = win.originalDimension.Height;
                                layoutSetting.OriginalWidth = win.originalDimension.Width;
                                // StartUpParam is looked up by the window's Title. A window with
                                // no title, or with no entry in dict_StartUpParam, keeps no
                                // startup parameter.
                                if (!string.IsNullOrEmpty(win.Title) && dict_StartUpParam.ContainsKey(win.Title))
                                    layoutSetting.StartUpParam = dict_StartUpParam[win.Title];

                                // GroupID is the hash code of the grouping container object, so
                                // entries in this file that carry the same value point at the same
                                // container object.
                                var container = win.AddGroupingContainerFrameworkElement as MdiContainer;
                                if (container != null)
                                    layoutSetting.GroupID = container.GetHashCode();

                                // SelectedIndex records the active tab; a window without a tab
                                // control stores 0.
                                if (win.PART_TabControl != null)
                                    layoutSetting.SelectedIndex = win.PART_TabControl.SelectedIndex;
                                else
                                    layoutSetting.SelectedIndex = 0;


                                // Sizes are floored to whole units before the edge checks below;
                                // for example, 402.7 becomes 402.
                                layoutSetting.Width = Math.Floor(layoutSetting.Width);
                                layoutSetting.Height = Math.Floor(layoutSetting.Height);
                                CommonLogs.Debug(this, "[DoSavePage] 2 layoutSetting.Width(" + layoutSetting.Width + ")");
                                CommonLogs.Debug(this, "[DoSavePage] 2 layoutSetting.Height(" + layoutSetting.Height + ")");

                                // A grouping window that overhangs the container's right or bottom
                                // edge by at most 5 units is trimmed to end exactly at that edge.
                                // A larger overhang is saved unchanged.
                                double gap = 5;

                                // Example: with container width 1000, X 600 and width 403, the sum
                                // is 1003. That is past 1000 but within 1005, so width becomes
                                // 400. With width 410 the sum is 1010, outside the gap, and 410 is
                                // kept.
                                if (layoutSetting.X + layoutSetting.Width > PART_MdiContainer.ActualWidth &&
                                    layoutSetting.X + layoutSetting.Width <= PART_MdiContainer.ActualWidth + gap)
                                {
                                    layoutSetting.Width = PART_MdiContainer.ActualWidth - layoutSetting.X;
                                    CommonLogs.Debug(this, "[DoSavePage] 3 layoutSetting.Width(" + layoutSetting.Width + ") = "
                                        + "PART_MdiContainer.ActualWidth(" + PART_MdiContainer.ActualWidth + ") - layoutSetting.X(" + layoutSetting.X + ")");
                                }

                                // Same trim vertically: Y 500 plus height 302 in an 800-high
                                // container gives 802, which is within 805, so height becomes 300.
                                if (layoutSetting.Y + layoutSetting.Height > PART_MdiContainer.ActualHeight &&
                                    layoutSetting.Y + layoutSetting.Height <= PART_MdiContainer.ActualHeight + gap)
                                {
                                    layoutSetting.Height = PART_MdiContainer.ActualHeight - layoutSetting.Y;
                                    CommonLogs.Debug(this, "[DoSavePage] 3 layoutSetting.Height(" + layoutSetting.Height + ") = "
                                        + "PART_MdiContainer.ActualHeight(" + PART_MdiContainer.ActualHeight + ") - layoutSetting.Y(" + layoutSetting.Y + ")");
                                }
                                // zindex advances only after the entry is added, which keeps the Z
                                // values consecutive.
                                settings.LayoutSettingCollection.Add(layoutSetting);
                                zindex++;
                            }
                            else if (win.Tag != null)
                            {
                                // If Tag is not a List<MenuContext>, the window is skipped
                                // entirely.
                                var list_menuContext = win.Tag as List<MenuContext>;
                                if (list_menuContext != null)
                                {
                                    // Only the first MenuContext decides: if its RegionType string
                                    // is in ToolWindowRegionTypes, the window and its tabs are not
                                    // saved.
                                    if (!ToolWindowRegionTypes.Contains(list_menuContext[0].RegionType.ToString())) // 不是ToolWindows或是不是不可關的
                                    {
                                        var layoutSetting = new MdiChildSetting();
                                        layoutSetting.X = win.Position.X;
                                        layoutSetting.Y = win.Position.Y;
                                        layoutSetting.Z = zindex;
                                        layoutSetting.Width = win.ActualWidth;
                                        layoutSetting.Height = win.ActualHeight;
                                        // ToList copies the menu contexts into a new list held by
                                        // this entry.
                                        layoutSetting.MenuContextList = list_menuContext.ToList();
                                        layoutSetting.WindowState = win.WindowState;
                                        // Unlike grouping windows, regular windows also keep their
                                        // colored-group membership: IsGroupMdiChild,
                                        // MdiChildGroupId and GroupColorIndex.
                                        layoutSetting.IsGroupMdiChild = win.IsGroupMdiChild;
                                        layoutSetting.MdiChildGroupId = win.MdiChildGroupId;
                                        layoutSetting.GroupColorIndex = win.GroupColorIndex;
                                        layoutSetting.Topmost = win.Topmost;
                                        layoutSetting.AutoHideTitle = win.AutoHideTitle;
                                        layoutSetting.OriginalX = win.originalDimension.X;
                                        layoutSetting.OriginalY = win.originalDimension.Y;
                                        layoutSetting.OriginalHeight = win.originalDimension.Height;
                                        layoutSetting.OriginalWidth = win.originalDimension.Width;
                                        if (!string.IsNullOrEmpty(win.Title) && dict_StartUpParam.ContainsKey(win.Title))
                                            layoutSetting.StartUpParam = dict_StartUpParam[win.Title];

                                        // For a window inside a group, GroupID is the hash code of
                                        // the container it lives in. When that container is a
                                        // grouping window's container, both entries carry the same
                                        // value.
                                        if (win.IsGroup)
                                            layoutSetting.GroupID = win.Container.GetHashCode();

                                        if (win.PART_TabControl != null)
                                            layoutSetting.SelectedIndex = win.PART_TabControl.SelectedIndex;
                                        else
                                            layoutSetting.SelectedIndex = 0;

                                        // This code already runs on this Dispatcher's thread, so
                                        // Invoke executes the flooring at once, before the edge
                                        // checks read the values.
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            layoutSetting.Width = Math.Floor(layoutSetting.Width);
                                            layoutSetting.Height = Math.Floor(layoutSetting.Height);
                                        });

                                        CommonLogs.Debug(this, "[DoSavePage] 5 layoutSetting.Width(" + layoutSetting.Width + ")");
                                        CommonLogs.Debug(this, "[DoSavePage] 5 layoutSetting.Height(" + layoutSetting.Height + ")");
                                        // Regular windows get a wider tolerance than grouping
                                        // windows: an overhang of up to 10 units is trimmed to the
                                        // container edge. For example, X 700 plus width 308 in a
                                        // 1000-wide container becomes width 300.
                                        double gap = 10;
                                        if (layoutSetting.X + layoutSetting.Width > PART_MdiContainer.ActualWidth &&
                                            layoutSetting.X + layoutSetting.Width <= PART_MdiContainer.ActualWidth + gap)
                                        {
                                            layoutSetting.Width = PART_MdiContainer.ActualWidth - layoutSetting.X;
                                            CommonLogs.Debug(this, "[DoSavePage] 6 layoutSetting.Width(" + layoutSetting.Width + ") = "
                                                + "PART_MdiContainer.ActualWidth(" + PART_MdiContainer.ActualWidth + ") - layoutSetting.X(" + layoutSetting.X + ")");
                                        }
                                        // Vertical counterpart: when Y plus height falls between
                                        // ActualHeight and ActualHeight plus 10, height is cut
                                        // back to ActualHeight minus Y.
                                        if (layoutSetting.Y + layoutSetting.Height > PART_MdiContainer.ActualHeight &&
                                            layoutSetting.Y + layoutSetting.Height <= PART_MdiContainer.ActualHeight + gap)
                                        {
                                            layoutSetting.Height = PART_MdiContainer.ActualHeight - layoutSetting.Y;
                                            CommonLogs.Debug(this, "[DoSavePage] 6 layoutSetting.Height(" + layoutSetting.Height + ") = "
                                                + "PART_MdiContainer.ActualHeight(" + PART_MdiContainer.ActualHeight + ") - layoutSetting.Y(" + layoutSetting.Y + ")");
                                        }
                                        // The window entry is added first, and the tab settings
                                        // are appended to its SettingStringCollection in the loop
                                        // that follows.
                                        settings.LayoutSettingCollection.Add(layoutSetting);
                                        zindex++;

                                        // One TabItemSetting is made per item in ItemsSource, in
                                        // that order. The checks below run in sequence, and a
                                        // later branch can replace the SettingString written by an
                                        // earlier one.
                                        foreach (FrameworkElement ff in win.ItemsSource)
                                        {
                                            var tabItemSetting = new TabItemSetting();
                                            layoutSetting.SettingStringCollection.Add(tabItemSetting);
                                            #region ITempWidget

                                            //保存方式是先GetSettingString--->Newtonsoft.Json.Linq.JObject 在調整為圖表需要的格式----->JsonConvert.SerializeObject
                                            //IChartWidget介面,IChartTool繼承IChartWidget，保存方式是先GetSettingString--->Newtonsoft.Json.Linq.JObject
                                            //GetSettingString是由客戶implement且回傳JSON格式的字串
                                            if (ff is ITempWidget cw)
                                            {
                                                CommonLogs.Debug(this, "[DoSavePage] GetSettingString......1 start " + ff.GetType());
                                                // The widget's own GetSettingString is tried first.
                                                // An exception is logged and treated as an empty
                                                // result, so one throwing widget does not end the
                                                // save.
                                                try
                                                {
                                                    tabItemSetting.SettingString = cw.GetSettingString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    CommonLogs.Error(this, ex);
                                                    tabItemSetting.SettingString = "";
                                                }
                                                // When no string came back, a minimal JSON object is
                                                // built from what the wrapper knows: the TabTitle
                                                // under Tag and, depending on the runtime type of
                                                // WidgetArgs, symbol and exchange identifiers.
                                                if (string.IsNullOrEmpty(tabItemSetting.SettingString))
                                                {
                                                    Newtonsoft.Json.Linq.JObject predefine = new Newtonsoft.Json.Linq.JObject();
                                                    predefine["Tag"] = cw.TabTitle;

                                                    //某些圖表會有WidgetArgs參數需要保存,重建圖表再帶進來
                                                    if (cw.WidgetArgs != null)
                                                    {
                                                        // A single ClassTypeInfo is stored as three fields:
                                                        // the SymbolType name, the exchange code and the
                                                        // class type code.
                                                        if (cw.WidgetArgs is ClassTypeInfo class_type_info)
                                                        {
                                                            var chart_symbol_type = class_type_info.SymbolType;
                                                            var chart_symbol_type_str = chart_symbol_type.ToString();
                                                            var chart_class_type_exchangeinfo_code = class_type_info.ExchangeInfo.Code;
                                                            var chart_class_type_code = class_type_info.Code;
                                                            predefine["_SymbolType"] = chart_symbol_type_str;
                                                            predefine["_ExchangeInfoCode"] = chart_class_type_exchangeinfo_code;
                                                            predefine["_ClassTypeInfoCode"] = chart_class_type_code;
                                                        }
                                                        else if (cw.WidgetArgs is List<ClassTypeInfo> list_class_type_info)
                                                        {
                                                            // A list of ClassTypeInfo is flattened into three
                                                            // parallel comma-joined strings, so the n-th part of
                                                            // each string belongs to the same item. Two items
                                                            // give values shaped like "A,B" in each field.
                                                            List<string> list_chart_symbol_type_str = new List<string>();
                                                            List<string> list_chart_class_type_exchangeinfo_code = new List<string>();
                                                            List<string> list_chart_class_type_code = new List<string>();
                                                            foreach (var class_type_info_item in list_class_type_info)
                                                            {
                                                                var chart_symbol_type = class_type_info_item.SymbolType;
                                                                var chart_symbol_type_str = chart_symbol_type.ToString();
                                                                var chart_class_type_exchangeinfo_code = class_type_info_item.ExchangeInfo.Code;
                                                                var chart_class_type_code = class_type_info_item.Code;
                                                                list_chart_symbol_type_str.Add(chart_symbol_type_str);
                                                                list_chart_class_type_exchangeinfo_code.Add(chart_class_type_exchangeinfo_code);
                                                                list_chart_class_type_code.Add(chart_class_type_code);
                                                            }
                                                            predefine["_SymbolTypeList"] = string.Join(",", list_chart_symbol_type_str);
                                                            predefine["_ExchangeInfoCodeList"] = string.Join(",", list_chart_class_type_exchangeinfo_code);
                                                            predefine["_ClassTypeInfoCodeList"] = string.Join(",", list_chart_class_type_code);
                                                        }
                                                        else if (cw.WidgetArgs is Tuple<ClassTypeInfo, string> tuple_class_type_info_and_type)
                                                        {
                                                            // The tuple form stores the same three fields as a
                                                            // single ClassTypeInfo, plus its string item under
                                                            // _Type.
                                                            var tuple_class_type_info = tuple_class_type_info_and_type.Item1;
                                                            var chart_symbol_type = tuple_class_type_info.SymbolType;
                                                            var chart_symbol_type_str = chart_symbol_type.ToString();
                                                            var chart_class_type_exchangeinfo_code = tuple_class_type_info.ExchangeInfo.Code;
                                                            var chart_class_type_code = tuple_class_type_info.Code;

                                                            var type = tuple_class_type_info_and_type.Item2;
                                                            predefine["_SymbolType"] = chart_symbol_type_str;
                                                            predefine["_ExchangeInfoCode"] = chart_class_type_exchangeinfo_code;
                                                            predefine["_ClassTypeInfoCode"] = chart_class_type_code;
                                                            predefine["_Type"] = type;
                                                        }
                                                        else if (cw.WidgetArgs is SymbolInfoBase symbol_info)
                                                        {
                                                            // For a SymbolInfoBase, only the Symbol string is
                                                            // kept.
                                                            predefine["Symbol"] = symbol_info.Symbol;
                                                        }
                                                    }
                                                    //添加WidgetStartUpParam
                                                    if (dict_hashCode_startUpParam.TryGetValue(cw.RealContent.GetHashCode(), out string widgetStartUpParam))
                                                    {
                                                        predefine["WidgetStartUpParam"] = widgetStartUpParam;
                                                        tabItemSetting.SettingString = JsonConvert.SerializeObject(predefine);
                                                    }

                                                    // The final serialization runs whether or not a
                                                    // startup parameter was found. The saved string
                                                    // carries Tag, any WidgetArgs fields and any startup
                                                    // parameter.
                                                    tabItemSetting.SettingString = JsonConvert.SerializeObject(predefine);
                                                    CommonLogs.Debug(this, "[DoSavePage] GetSettingString......1 " + tabItemSetting.SettingString);
                                                }
                                            }
                                            #endregion

                                            #region 取得Widget的Title,用於無下單功能的子視窗

                                            // widgetTitle is keyed by the MdiChild's hash code, so
                                            // every tab of one window gets the same title. It
                                            // stays empty when no entry exists, and then nothing
                                            // is merged.
                                            var widgetTitle = "";
                                            if (dict_mdichild_widgetTitle.ContainsKey(win.GetHashCode()))
                                                widgetTitle = dict_mdichild_widgetTitle[win.GetHashCode()];
                                            #endregion

                                            #region IMasterWidget 介面
                                            //某些Widget如OrderBox不一定會DataContext,可以設置為IMasterWidget
                                            //如果是IMasterWidget取得IMasterWidget.DataContext
                                            if (ff is IMasterWidget mw)
                                            {
                                                CommonLogs.Debug(this, "[DoSavePage] GetSettingString......3 start " + ff.GetType());
                                                var settingString = "";
                                                // Exceptions from the widget are logged and treated
                                                // as an empty string.
                                                try
                                                {
                                                    settingString = mw.GetSettingString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    CommonLogs.Error(this, ex);
                                                    settingString = "";
                                                }
                                                // For an IMasterWidget, a non-empty GetSettingString
                                                // replaces whatever the ITempWidget branch wrote.
                                                // When the result is empty or the call threw, the
                                                // string cached in dict_widget_settingString for
                                                // that widget is used. If no cached string exists
                                                // either, the earlier value stays.
                                                if (!string.IsNullOrEmpty(settingString))
                                                {
                                                    tabItemSetting.SettingString = settingString;
                                                }
                                                else
                                                {
                                                    if (dict_widget_settingString.TryGetValue(mw, out string tempWidgetSettingString))
                                                    {
                                                        tabItemSetting.SettingString = tempWidgetSettingString;
                                                    }
                                                }

                                                CommonLogs.Debug(this, "[DoSavePage] GetSettingString......3 " + settingString);

                                                #region 下單專用
                                                //v2.0.5.4成交里要過濾群組,那DataContext也必須存filterAccountList
                                                var filterAccountList = new List<string>();

                                                // Filter accounts come from the widget's MdiWindow;
                                                // without one the list stays empty. They are copied
                                                // into the window-level layoutSetting only when
                                                // non-empty. With several tabs, the last tab that
                                                // has accounts decides, and an empty list never
                                                // clears an earlier one.
                                                if (mw.MdiWindow != null)
                                                    filterAccountList = mw.MdiWindow.GetFilterAccount();

                                                //若filterAccountList為空,auto csv的layout將會資料群組不對
                                                if (filterAccountList.Count > 0)
                                                    layoutSetting.FilterAccountList = filterAccountList.ToList();

                                                CommonLogs.Debug(this, "[DoSavePage] FilterAccountList......3 " + string.Join(",", layoutSetting.FilterAccountList));

                                                //要把widgetTitle重新設置進tabItemSetting.SettingString的json中
                                                try
                                                {
                                                    // The title is merged only when the setting string
                                                    // parses to a JSON object. A string that parses to
                                                    // an array or a plain value is left as is.
                                                    // Unparsable text throws; the catch logs it, keeps
                                                    // the string unchanged and skips the
                                                    // startup-parameter merge.
                                                    if (!string.IsNullOrEmpty(widgetTitle) && tabItemSetting.SettingString != null)
                                                    {
                                                        if (JsonConvert.DeserializeObject(tabItemSetting.SettingString) is JObject settingJObj)
                                                        {
                                                            settingJObj["WidgetTitle"] = widgetTitle;
                                                            tabItemSetting.SettingString = JsonConvert.SerializeObject(settingJObj);
                                                        }
                                                    }
                                                    //添加WidgetStartUpParam
                                                    if (dict_hashCode_startUpParam.TryGetValue(ff.GetHashCode(), out string widgetStartUpParam))
                                                    {
                                                        // Here the startup parameter is keyed by the
                                                        // element's own hash code, not RealContent's. The
                                                        // string is parsed again after the title merge, so
                                                        // both keys end up in one object.
                                                        if (tabItemSetting.SettingString != null)
                                                        {
                                                            if (JsonConvert.DeserializeObject(tabItemSetting.SettingString) is JObject settingJObj)
                                                            {
                                                                settingJObj["WidgetStartUpParam"] = widgetStartUpParam;
                                                                tabItemSetting.SettingString = JsonConvert.SerializeObject(settingJObj);
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    CommonLogs.Error(this, ex);
                                                }
                                                #endregion
                                            }
                                            #endregion

                                            #region  DataContext是IMasterWidget
                                            //DataContext是IMasterWidget取得IMasterWidget.DataContext
                                            if (ff.DataContext is IMasterWidget mw2)
                                            {
                                                // A view whose DataContext is an IMasterWidget goes
                                                // through the same steps, with the DataContext as
                                                // the source. This check follows the direct one, so
                                                // its non-empty string wins when both apply.
                                                CommonLogs.Debug(this, "[DoSavePage] GetSettingString......5 start " + ff.GetType());
                                                var settingString = "";
                                                try
                                                {
                                                    settingString = mw2.GetSettingString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    CommonLogs.Error(this, ex);
                                                    settingString = "";
                                                }
                                                if (!string.IsNullOrEmpty(settingString))
                                                {
                                                    tabItemSetting.SettingString = settingString;
                                                }
                                                else
                                                {
                                                    if (dict_widget_settingString.TryGetValue(mw2, out string tempWidgetSettingString))
                                                    {
                                                        tabItemSetting.SettingString = tempWidgetSettingString;
                                                    }
                                                }

                                                CommonLogs.Debug(this, "[DoSavePage] GetSettingString......5 " + settingString);

                                                #region 下單專用
                                                //v2.0.5.4成交里要過濾群組,那DataContext也必須存filterAccountList
                                                var filterAccountList = new List<string>();

                                                // Same rule as above: accounts are copied to the
                                                // window entry only when the list is non-empty.
                                                if (mw2.MdiWindow != null)
                                                    filterAccountList = mw2.MdiWindow.GetFilterAccount();

                                                if (filterAccountList.Count > 0)
                                                    layoutSetting.FilterAccountList = filterAccountList.ToList();

                                                CommonLogs.Debug(this, "[DoSavePage] FilterAccountList......5 " + string.Join(",", layoutSetting.FilterAccountList));


                                                //要把widgetTitle重新設置進tabItemSetting.SettingString的json中
                                                try
                                                {
                                                    // Same merge order as above: title first, then the
                                                    // startup parameter keyed by the element's hash
                                                    // code, each applied to a fresh parse of the current
                                                    // string.
                                                    if (!string.IsNullOrEmpty(widgetTitle) && tabItemSetting.SettingString != null)
                                                    {
                                                        if (JsonConvert.DeserializeObject(tabItemSetting.SettingString) is JObject settingJObj)
                                                        {
                                                            settingJObj["WidgetTitle"] = widgetTitle;
                                                            tabItemSetting.SettingString = JsonConvert.SerializeObject(settingJObj);
                                                        }
                                                    }
                                                    //添加WidgetStartUpParam
                                                    if (dict_hashCode_startUpParam.TryGetValue(ff.GetHashCode(), out string widgetStartUpParam) && tabItemSetting.SettingString != null)
                                                    {
                                                        if (JsonConvert.DeserializeObject(tabItemSetting.SettingString) is JObject settingJObj)
                                                        {
                                                            settingJObj["WidgetStartUpParam"] = widgetStartUpParam;
                                                            tabItemSetting.SettingString = JsonConvert.SerializeObject(settingJObj);
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    CommonLogs.Error(this, ex);
                                                }
                                                #endregion
                                            }
                                            #endregion
                                            // Custom header and color status are looked up by
                                            // RealContent for wrapped widgets and by the element
                                            // itself otherwise. An empty custom header is not
                                            // stored.
                                            if (ff is ITempWidget twd)
                                            {
                                                if (win.dict_customHeader.TryGetValue(twd.RealContent, out string customHeader))
                                                {
                                                    if (!string.IsNullOrEmpty(customHeader))
                                                        tabItemSetting.CustomHeader = customHeader;
                                                }

                                                if (win.dict_tabItemColorStatus.TryGetValue(twd.RealContent, out MdiChild.TabItemColorStatus status))
                                                {
                                                    tabItemSetting.ColorStatus = status;
                                                }
                                            }
                                            else
                                            {
                                                if (win.dict_customHeader.TryGetValue(ff, out string customHeader))
                                                {
                                                    if (!string.IsNullOrEmpty(customHeader))
                                                        tabItemSetting.CustomHeader = customHeader;
                                                }

                                                if (win.dict_tabItemColorStatus.TryGetValue(ff, out var status))
                                                {
                                                    tabItemSetting.ColorStatus = status;
                                                }
                                            }
                                            // isTabSingleLine is a window-level flag, copied to
                                            // every tab entry of that window.
                                            tabItemSetting.IsTabSingleLine = win.isTabSingleLine;
                                        }


                                    }
                                }
                            }
                        }
                    }


                    //儲存DetachWindow區域
                    if (MdiChild.list_all_detachWindow.Count > 0)
                    {
                        // Detached windows live outside the container, so their positions and
                        // sizes are divided by the screen scale before saving. With scale 1.5, a
                        // Left of 300 is stored as 200.
                        double scale = Common.GetScreenScale1();

                        // list_all_detachWindow is a static list on MdiChild, so this walks every
                        // detached window in it, not only those opened from this control.
                        foreach (var win in MdiChild.list_all_detachWindow)
                        {
                            if (win.MdiChild != null && win.MdiChild.IsPrepare)
                                // 該視窗要被關閉
                                continue;

                            // Only the first child of a detached window's container is saved. A
                            // detached window with a missing or empty container is skipped.
                            if (win.container != null && win.container.Children.Count > 0)
                            {
                                var mdichild = win.container.Children[0];

                                if (mdichild != null)
                                {
                                    var list_menuContext = mdichild.Tag as List<MenuContext>;
                                    if (list_menuContext != null)
                                    {
                                        // Same tool-window filter as for docked windows, decided
                                        // by the first MenuContext only.
                                        if (!ToolWindowRegionTypes.Contains(list_menuContext[0].RegionType.ToString()))
                                        {
                                            var layoutSetting = new MdiChildSetting();

                                            // Both conditions hold only when ActualHeight is 100
                                            // or less. In that case the window's own size is
                                            // ignored and the first MenuContext's size is used.
                                            // For example, ActualHeight 80 with a MenuContext
                                            // width of 600 at scale 1.25 stores width 480.
                                            if (win.ActualHeight <= 160 && win.ActualHeight <= 100)
                                            {
                                                CommonLogs.Debug(this, "[DoSavePage] RegionType=" + list_menuContext[0].RegionType + " win.ActualHeight=" + win.ActualHeight + " win.ActualWidth=" + win.ActualWidth + " ---> size 無效!!");
                                                layoutSetting.Width = list_menuContext[0].Width / scale;
                                                layoutSetting.Height = list_menuContext[0].Height / scale;
                                                CommonLogs.Debug(this, "[DoSavePage] 7 layoutSetting.Width(" + layoutSetting.Width + ") = list_menuContext[0].Width(" + list_menuContext[0].Width + ") / scale(" + scale + ")");
                                                CommonLogs.Debug(this, "[DoSavePage] 7 layoutSetting.Height(" + layoutSetting.Height + ") = list_menuContext[0].Height(" + list_menuContext[0].Height + ") / scale(" + scale + ")");
                                            }
                                            else
                                            {
                                                // Otherwise the real size is stored divided by
                                                // scale: 1500 by 900 at scale 1.5 becomes 1000 by
                                                // 600.
                                                layoutSetting.Width = win.ActualWidth / scale;
                                                layoutSetting.Height = win.ActualHeight / scale;
                                                CommonLogs.Debug(this, "[DoSavePage] 8 layoutSetting.Width(" + layoutSetting.Width + ") = win.ActualWidth(" + win.ActualWidth + ") / scale(" + scale + ")");
                                                CommonLogs.Debug(this, "[DoSavePage] 8 layoutSetting.Height(" + layoutSetting.Height + ") = win.ActualHeight(" + win.ActualHeight + ") / scale(" + scale + ")");
                                            }

                                            // Menu contexts are copied into a new list, as for
                                            // docked windows.
                                            layoutSetting.MenuContextList = list_menuContext.ToList();


                                            // WindowState comes from the detached window, while
                                            // Topmost and AutoHideTitle come from the hosted
                                            // MdiChild. IsDetachTopmost below holds the detached
                                            // window's own Topmost.
                                            layoutSetting.WindowState = win.WindowState;
                                            layoutSetting.Topmost = mdichild.Topmost;
                                            layoutSetting.AutoHideTitle = mdichild.AutoHideTitle;

                                            // Unlike docked entries, the original dimensions here
                                            // are also divided by scale.
                                            layoutSetting.OriginalX = mdichild.originalDimension.X / scale;
                                            layoutSetting.OriginalY = mdichild.originalDimension.Y / scale;
                                            layoutSetting.OriginalHeight = mdichild.originalDimension.Height / scale;
                                            layoutSetting.OriginalWidth = mdichild.originalDimension.Width / scale;
                                            // The startup parameter lookup uses the hosted
                                            // MdiChild's Title.
                                            if (dict_StartUpParam.ContainsKey(mdichild.Title))
                                                layoutSetting.StartUpParam = dict_StartUpParam[mdichild.Title];

                                            // For a grouping MdiChild, GroupID is the hash code of
                                            // its grouping container, the same key form used for
                                            // docked grouping windows.
                                            if (mdichild.Grouping)
                                                layoutSetting.GroupID = mdichild.AddGroupingContainerFrameworkElement.GetHashCode();
                                            // IsDetach marks the entry as a detached window. No Z
                                            // value is set and zindex is not advanced for detached
                                            // entries.
                                            layoutSetting.IsDetach = true;
                                            layoutSetting.IsDetachTopmost = win.Topmost;

                                            // Left and Top give the current position. The four
                                            // WindowNormal values are copied from the detached
                                            // window's matching properties, all divided by scale.
                                            layoutSetting.X = win.Left / scale;
                                            layoutSetting.Y = win.Top / scale;
                                            layoutSetting.WindowNormalX = win.WindowNormalLeft / scale;
                                            layoutSetting.WindowNormalY = win.WindowNormalTop / scale;
                                            layoutSetting.WindowNormalHeight = win.WindowNormalHeight / scale;
                                            layoutSetting.WindowNormalWidth = win.WindowNormalWidth / scale;

                                            // Colored grouping for detached windows comes from the
                                            // detached window's own group fields, with
                                            // DetachWindowGroupId in place of MdiChildGroupId.
                                            layoutSetting.IsGroupMdiChild = win.IsGroupDetachWindow;
                                            layoutSetting.DetachWindowGroupId = win.DetachWindowGroupId;
                                            layoutSetting.GroupColorIndex = win.GroupColorIndex;


                                            // Selected tab index, or 0 when there is no tab
                                            // control.
                                            if (mdichild.PART_TabControl != null)
                                                layoutSetting.SelectedIndex = mdichild.PART_TabControl.SelectedIndex;
                                            else
                                                layoutSetting.SelectedIndex = 0;

                                            CommonLogs.Debug(this, "[DoSavePage] RegionType=" + list_menuContext[0].RegionType + " win.ActualHeight=" + win.ActualHeight + " win.ActualWidth=" + win.ActualWidth + " scale=" + scale +
                                                " layoutSetting.Height=" + layoutSetting.Height + " layoutSetting.Width=" + layoutSetting.Width + " layoutSetting.X=" + layoutSetting.X + " layoutSetting.Y=" + layoutSetting.Y);

                                            // The entry is added before its tabs are collected, as
                                            // in the docked branch.
                                            settings.LayoutSettingCollection.Add(layoutSetting);

                                            // Tabs of a detached window go through the same
                                            // ordered checks as docked tabs, and later branches
                                            // can replace earlier strings.
                                            foreach (FrameworkElement ff in mdichild.ItemsSource)
                                            {
                                                var tabItemSetting = new TabItemSetting();
                                                layoutSetting.SettingStringCollection.Add(tabItemSetting);

                                                #region IChartWidget
                                                // The fallback JSON in this branch handles only
                                                // ClassTypeInfo and List<ClassTypeInfo> arguments.
                                                // Tuple and SymbolInfoBase arguments, and the
                                                // RealContent startup parameter, are not added here.
                                                if (ff is ITempWidget cw)
                                                {
                                                    CommonLogs.Debug(this, "[DoSavePage] GetSettingString......2 start" + ff.GetType());
                                                    try
                                                    {
                                                        tabItemSetting.SettingString = cw.GetSettingString();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        CommonLogs.Error(this, ex);
                                                        tabItemSetting.SettingString = "";
                                                    }

                                                    if (string.IsNullOrEmpty(tabItemSetting.SettingString))
                                                    {
                                                        Newtonsoft.Json.Linq.JObject predefine = new Newtonsoft.Json.Linq.JObject();
                                                        predefine["Tag"] = cw.TabTitle;

                                                        //某些圖表會有WidgetArgs參數需要保存,重建圖表再帶進來
                                                        if (cw.WidgetArgs != null)
                                                        {
                                                            if (cw.WidgetArgs is ClassTypeInfo class_type_info)
                                                            {
                                                                var chart_symbol_type = class_type_info.SymbolType;
                                                                var chart_symbol_type_str = chart_symbol_type.ToString();
                                                                var chart_class_type_exchangeinfo_code = class_type_info.ExchangeInfo.Code;
                                                                var chart_class_type_code = class_type_info.Code;
                                                                predefine["_SymbolType"] = chart_symbol_type_str;
                                                                predefine["_ExchangeInfoCode"] = chart_class_type_exchangeinfo_code;
                                                                predefine["_ClassTypeInfoCode"] = chart_class_type_code;
                                                            }
                                                            else if (cw.WidgetArgs is List<ClassTypeInfo> list_class_type_info)
                                                            {
                                                                List<string> list_chart_symbol_type_str = new List<string>();
                                                                List<string> list_chart_class_type_exchangeinfo_code = new List<string>();
                                                                List<string> list_chart_class_type_code = new List<string>();
                                                                foreach (var class_type_info_item in list_class_type_info)
                                                                {
                                                                    var chart_symbol_type = class_type_info_item.SymbolType;
                                                                    var chart_symbol_type_str = chart_symbol_type.ToString();
                                                                    var chart_class_type_exchangeinfo_code = class_type_info_item.ExchangeInfo.Code;
                                                                    var chart_class_type_code = class_type_info_item.Code;
                                                                    list_chart_symbol_type_str.Add(chart_symbol_type_str);
                                                                    list_chart_class_type_exchangeinfo_code.Add(chart_class_type_exchangeinfo_code);
                                                                    list_chart_class_type_code.Add(chart_class_type_code);
                                                                }
                                                                predefine["_SymbolTypeList"] = string.Join(",", list_chart_symbol_type_str);
                                                                predefine["_ExchangeInfoCodeList"] = string.Join(",", list_chart_class_type_exchangeinfo_code);
                                                                predefine["_ClassTypeInfoCodeList"] = string.Join(",", list_chart_class_type_code);
                                                            }
                                                        }
                                                        // Serializes Tag plus any argument fields as the
                                                        // tab's setting string.
                                                        tabItemSetting.SettingString = JsonConvert.SerializeObject(predefine);
                                                        CommonLogs.Debug(this, "[DoSavePage] GetSettingString......2 " + tabItemSetting.SettingString);
                                                    }
                                                }
                                                #endregion

                                                #region 取得Widget的Title,用於無下單功能的子視窗

                                                // The title lookup uses the hosted MdiChild's hash
                                                // code, not the detached window's.
                                                var widgetTitle = "";
                                                if (dict_mdichild_widgetTitle.ContainsKey(mdichild.GetHashCode()))
                                                    widgetTitle = dict_mdichild_widgetTitle[mdichild.GetHashCode()];
                                                #endregion

                                                #region  IMasterWidget
                                                if (ff is IMasterWidget mw)
                                                {
                                                    CommonLogs.Debug(this, "[DoSavePage] GetSettingString......4 start " + ff.GetType());
                                                    var settingString = "";
                                                    try
                                                    {
                                                        settingString = mw.GetSettingString();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        CommonLogs.Error(this, ex);
                                                        settingString = "";
                                                    }

                                                    // A non-empty result replaces the earlier string.
                                                    // Otherwise the cached string for this widget is
                                                    // used if one exists, and if not, the earlier value
                                                    // stays.
                                                    if (!string.IsNullOrEmpty(settingString))
                                                    {
                                                        tabItemSetting.SettingString = settingString;
                                                    }
                                                    else
                                                    {
                                                        if (dict_widget_settingString.TryGetValue(mw, out string tempWidgetSettingString))
                                                        {
                                                            tabItemSetting.SettingString = tempWidgetSettingString;
                                                        }
                                                    }
                                                    CommonLogs.Debug(this, "[DoSavePage] GetSettingString......4 " + settingString);

                                                    #region 下單專用
                                                    //v2.0.5.4成交里要過濾群組,那DataContext也必須存filterAccountList
                                                    var filterAccountList = new List<string>();

                                                    if (mw.MdiWindow != null)
                                                        filterAccountList = mw.MdiWindow.GetFilterAccount();

                                                    // Accounts are copied to the detached entry only
                                                    // when the list is non-empty, so the last tab with
                                                    // accounts decides.
                                                    if (filterAccountList.Count > 0)
                                                        layoutSetting.FilterAccountList = filterAccountList.ToList();

                                                    CommonLogs.Debug(this, "[DoSavePage] FilterAccountList......4 " + string.Join(",", layoutSetting.FilterAccountList));
                                                    //要把widgetTitle重新設置進tabItemSetting.SettingString的json中
                                                    try
                                                    {
                                                        // Title first, then the startup parameter keyed by
                                                        // the element's hash code. Each merge applies only
                                                        // when the current string parses to a JSON object.
                                                        if (!string.IsNullOrEmpty(widgetTitle) && tabItemSetting.SettingString != null)
                                                        {
                                                            if (JsonConvert.DeserializeObject(tabItemSetting.SettingString) is JObject settingJObj)
                                                            {
                                                                settingJObj["WidgetTitle"] = widgetTitle;
                                                                tabItemSetting.SettingString = JsonConvert.SerializeObject(settingJObj);
                                                            }
                                                        }

                                                        //添加WidgetStartUpParam
                                                        if (dict_hashCode_startUpParam.TryGetValue(ff.GetHashCode(), out string widgetStartUpParam))
                                                        {
                                                            if (tabItemSetting.SettingString != null)
                                                            {
                                                                if (JsonConvert.DeserializeObject(tabItemSetting.SettingString) is JObject settingJObj)
                                                                {
                                                                    settingJObj["WidgetStartUpParam"] = widgetStartUpParam;
                                                                    tabItemSetting.SettingString = JsonConvert.SerializeObject(settingJObj);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        CommonLogs.Error(this, ex);
                                                    }
                                                    #endregion
                                                }
                                                #endregion

                                                #region DataContext是IMasterWidget
                                                // The DataContext branch runs last, so its non-empty
                                                // string wins over the direct IMasterWidget and
                                                // ITempWidget results.
                                                if (ff.DataContext is IMasterWidget mw2)
                                                {
                                                    CommonLogs.Debug(this, "[DoSavePage] GetSettingString......6 start " + ff.GetType());

                                                    var settingString = "";
                                                    try
                                                    {
                                                        settingString = mw2.GetSettingString();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        CommonLogs.Error(this, ex);
                                                        settingString = "";
                                                    }

                                                    if (!string.IsNullOrEmpty(settingString))
                                                    {
                                                        tabItemSetting.SettingString = settingString;
                                                    }
                                                    else
                                                    {
                                                        if (dict_widget_settingString.TryGetValue(mw2, out string tempWidgetSettingString))
                                                        {
                                                            tabItemSetting.SettingString = tempWidgetSettingString;
                                                        }
                                                    }
                                                    CommonLogs.Debug(this, "[DoSavePage] GetSettingString......6 " + settingString);

                                                    #region 下單專用
                                                    //v2.0.5.4成交里要過濾群組,那DataContext也必須存filterAccountList
                                                    var filterAccountList = new List<string>();

                                                    if (mw2.MdiWindow != null)
                                                        filterAccountList = mw2.MdiWindow.GetFilterAccount();

                                                    if (filterAccountList.Count > 0)
                                                        layoutSetting.FilterAccountList = filterAccountList.ToList();

                                                    CommonLogs.Debug(this, "[DoSavePage] FilterAccountList......6 " + string.Join(",", layoutSetting.FilterAccountList));

                                                    // Both merges share one try. A parse failure is
                                                    // logged and leaves the string as it was at that
                                                    // point, skipping any merge after it.
                                                    try
                                                    {
                                                        //要把widgetTitle重新設置進tabItemSetting.SettingString的json中

                                                        if (!string.IsNullOrEmpty(widgetTitle))
                                                        {
                                                            if (JsonConvert.DeserializeObject(tabItemSetting.SettingString) is JObject settingJObj)
                                                            {
                                                                settingJObj["WidgetTitle"] = widgetTitle;
                                                                tabItemSetting.SettingString = JsonConvert.SerializeObject(settingJObj);
                                                            }
                                                        }

                                                        //添加WidgetStartUpParam
                                                        if (dict_hashCode_startUpParam.TryGetValue(ff.GetHashCode(), out string widgetStartUpParam))
                                                        {
                                                            if (JsonConvert.DeserializeObject(tabItemSetting.SettingString) is JObject settingJObj)
                                                            {
                                                                settingJObj["WidgetStartUpParam"] = widgetStartUpParam;
                                                                tabItemSetting.SettingString = JsonConvert.SerializeObject(settingJObj);
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        CommonLogs.Error(this, ex);
                                                    }
                                                    #endregion
                                                }
                                                #endregion

                                                // As in the docked branch, lookups use RealContent
                                                // for wrapped widgets and the element itself
                                                // otherwise, and an empty header is not stored.
                                                if (ff is ITempWidget twd)
                                                {
                                                    if (mdichild.dict_customHeader.TryGetValue(twd.RealContent, out string customHeader))
                                                    {
                                                        if (!string.IsNullOrEmpty(customHeader))
                                                            tabItemSetting.CustomHeader = customHeader;
                                                    }

                                                    if (mdichild.dict_tabItemColorStatus.TryGetValue(twd.RealContent, out var status))
                                                    {
                                                        tabItemSetting.ColorStatus = status;
                                                    }
                                                }
                                                else
                                                {
                                                    if (mdichild.dict_customHeader.TryGetValue(ff, out string customHeader))
                                                    {
                                                        if (!string.IsNullOrEmpty(customHeader))
                                                            tabItemSetting.CustomHeader = customHeader;
                                                    }

                                                    if (mdichild.dict_tabItemColorStatus.TryGetValue(ff, out var status))
                                                    {
                                                        tabItemSetting.ColorStatus = status;
                                                    }
                                                }
                                                // The hosted MdiChild's single-line flag is copied
                                                // to every tab entry.
                                                tabItemSetting.IsTabSingleLine = mdichild.isTabSingleLine;
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }


                    // After all windows are collected, container-wide values are set: the
                    // auto-resize flag, the start region type and the page name.
                    settings.IsAutoResize = PART_MdiContainer.IsAutoResize;
                    settings.StartRegionType = start_regionType;
                    settings.WindowName = pageName;

                    // DpiScale and the container size are stored next to the entries. Those
                    // entries hold container-relative positions for docked windows and
                    // scale-divided values for detached ones.
                    settings.DpiScale = Common.GetScreenScale1();
                    settings.ContainerWidth = PART_MdiContainer.ActualWidth;
                    settings.ContainerHeight = PART_MdiContainer.ActualHeight;
                    CommonLogs.Debug(this, "[DoSavePage] ContainerWidth=" + settings.ContainerWidth);
                    CommonLogs.Debug(this, "[DoSavePage] ContainerHeight=" + settings.ContainerHeight);

                    // The file key is PAGE_FILE followed by the page name. This is the only write,
                    // and it happens after every entry has been collected.
                    ConfigStore.SavePublicConfig<MdiContainerSettings>(settings, PAGE_FILE + pageName);

                    CommonLogs.Debug(this, "[DoSavePage] file=page_" + pageName);

                    // Only a child window updates titles. The main window's label and this
                    // window's title both show the page name with every "_last" removed; for
                    // example, "Trade_last" shows as "Trade".
                    if (isChildWindow)
                    {
                        (I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label).Content = pageName.Replace("_last", "");
                        //window title 設置 layout名稱
                        Window.GetWindow(this).Title = pageName.Replace("_last", "");

                        // SetWindowTitle runs after the direct title assignment above.
                        SetWindowTitle();

                        // Other listeners learn the new name through a topic message made of
                        // CHANGE_NAME, the page name and this process's id, shaped like
                        // CHANGE_NAME + "Trade,PID=1234".
                        TopicPublish(CHANGE_NAME + pageName + ",PID=" + Process.GetCurrentProcess().Id);
                    }
                }
                catch (Exception ex)
                {
                    // Failures inside the queued work end here. They are logged, not rethrown, so
                    // the Wait above returns normally and the caller cannot tell a failed save
                    // from a successful one.
                    CommonLogs.Error(this, ex);
                }
            })).Wait();
        }
    }
}
