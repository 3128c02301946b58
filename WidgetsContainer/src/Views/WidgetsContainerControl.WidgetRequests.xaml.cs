/*
 * Wires events published to this container control to on-screen effects: a product-search dialog
 * opens, a home page is shown, the opened-widget list is highlighted or trimmed, and widgets are
 * resolved from the dependency container and placed in a tab or a new MDI child window. Each
 * handler receives an EventPlatformArgs, checks the shape of its Args, and hands UI work to the
 * control's Dispatcher. The handlers share dictionaries kept on the rest of the class.
 * dict_StartUpParam maps an MDI child title to a startup parameter. dict_RegionTypeView maps the
 * concatenation region type + startup parameter to the live widget elements. dict_regionType_title
 * supplies default tab titles. Widgets added through OnResolveWidget are recorded in
 * dict_RegionTypeView, and OnCloseWidget and OnCloseMdiChild remove them again using the same
 * concatenated key. Any exception inside a handler is logged through CommonLogs.Error and not
 * rethrown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Domains.WidgetContainer;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainerControl.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// 開啟 SymbolSearchWindow
        /// </summary>
        /// <param name="obj"></param>
        private void OnShowProductSelectorWindow(object obj)
        {
            // Dispatcher.Invoke is synchronous, so when this handler is raised from a background
            // thread, that thread stays blocked until the delegate finishes. Because the delegate
            // ends with a modal ShowDialog, the caller waits until the product selector window is
            // closed.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    EventPlatformArgs e = obj as EventPlatformArgs; //指令來源字串
                    // Four Args shapes are accepted: a list of symbol-type names or a single name,
                    // each with or without a trailing bool for defaultFutType. Any other shape, or
                    // a non-EventPlatformArgs object, does nothing.
                    if (e != null)
                    {
                        /* Tuple <歸屬SymbolType, 目前報價商品顯示, 目前報價商品內部, 目前報價商品, 指定索引商品, 使用方式>*/
                        //for search 報價using
                        if (e.Args is Tuple<List<string>, string, string, int, List<string>> p)
                        {
                            //symbolType as symbolTypeList
                            List<string> symbolType = new List<string>();
                            string symbolText = "";
                            string symbolId = "";
                            int searchType = 0;
                            List<string> existKeywords = null;
                            // ToList makes a separate list, so the loop below does not iterate the
                            // caller's list directly.
                            symbolType = p.Item1.ToList();
                            symbolText = p.Item2;
                            symbolId = p.Item3;
                            searchType = p.Item4;
                            existKeywords = p.Item5;

                            //開啟期貨搜尋視窗
                            bool defaultFutType = false;
                            List<SymbolType> symbolTypeList = new List<SymbolType>();
                            // Only the names OP_Fut, OP_Opt and OP_Spd, matched exactly against
                            // the enum's ToString, become SymbolType values; every other string is
                            // silently dropped. Input order and duplicates are kept, so ["OP_Opt",
                            // "Stock", "OP_Opt"] yields [OP_Opt, OP_Opt], and a list with no
                            // matching name gives an empty list.
                            foreach (var symbolTypeStr in symbolType)
                            {
                                if (symbolTypeStr == SymbolType.OP_Fut.ToString())
                                {
                                    symbolTypeList.Add(SymbolType.OP_Fut);
                                }
                                else if (symbolTypeStr == SymbolType.OP_Opt.ToString())
                                {
                                    symbolTypeList.Add(SymbolType.OP_Opt);
                                }
                                else if (symbolTypeStr == SymbolType.OP_Spd.ToString())
                                {
                                    symbolTypeList.Add(SymbolType.OP_Spd);
                                }
                            }

                            // The window gets the event's Guid, presumably so its selection can be
                            // routed back through selectSymbolPlatform to the requester. The two
                            // shapes without a bool always pass defaultFutType as false.
                            ProductSelectorWindow productSelectorWindow = new ProductSelectorWindow(selectSymbolPlatform, _symbolInfoService,
                                    e.Guid, searchType, symbolText, symbolId, symbolTypeList, existKeywords, defaultFutType);
                            // Setting Owner to the window hosting this control is what makes
                            // CenterOwner position the dialog over it. The dialog also stays above
                            // that window.
                            productSelectorWindow.Owner = Window.GetWindow(this);
                            productSelectorWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                            // ShowDialog returns only after the user closes the selector, so
                            // nothing after this line runs while the dialog is open.
                            productSelectorWindow.ShowDialog();
                        }
                        else if (e.Args is Tuple<string, string, string, int, List<string>> p2)
                        {
                            /* Tuple <歸屬SymbolType, 目前報價商品顯示, 目前報價商品內部, 目前報價商品, 指定索引商品, 使用方式>*/
                            //for search 報價using
                            //symbolType as symbolTypeList
                            List<string> symbolType = new List<string>();
                            string symbolText = "";
                            string symbolId = "";
                            int searchType = 0;
                            List<string> existKeywords = null;
                            // In the single-name shapes, the one string is wrapped into a
                            // one-element list so the same name-to-enum mapping can be reused.
                            symbolType.Add(p2.Item1);
                            symbolText = p2.Item2;
                            symbolId = p2.Item3;
                            searchType = p2.Item4;
                            existKeywords = p2.Item5;

                            //開啟期貨搜尋視窗
                            bool defaultFutType = false;
                            List<SymbolType> symbolTypeList = new List<SymbolType>();
                            foreach (var symbolTypeStr in symbolType)
                            {
                                if (symbolTypeStr == SymbolType.OP_Fut.ToString())
                                {
                                    symbolTypeList.Add(SymbolType.OP_Fut);
                                }
                                else if (symbolTypeStr == SymbolType.OP_Opt.ToString())
                                {
                                    symbolTypeList.Add(SymbolType.OP_Opt);
                                }
                                else if (symbolTypeStr == SymbolType.OP_Spd.ToString())
                                {
                                    symbolTypeList.Add(SymbolType.OP_Spd);
                                }
                            }

                            ProductSelectorWindow productSelectorWindow = new ProductSelectorWindow(selectSymbolPlatform, _symbolInfoService,
                                    e.Guid, searchType, symbolText, symbolId, symbolTypeList, existKeywords, defaultFutType);
                            productSelectorWindow.Owner = Window.GetWindow(this);
                            productSelectorWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                            productSelectorWindow.ShowDialog();
                        }
                        else if (e.Args is Tuple<List<string>, string, string, int, List<string>, bool> p3)
                        {
                            /* Tuple <歸屬SymbolType, 目前報價商品顯示, 目前報價商品內部, 目前報價商品, 指定索引商品, 使用方式>*/
                            //for search 報價using
                            //symbolType as symbolTypeList
                            List<string> symbolType = new List<string>();
                            string symbolText = "";
                            string symbolId = "";
                            int searchType = 0;
                            List<string> existKeywords = null;
                            symbolType = p3.Item1.ToList();
                            symbolText = p3.Item2;
                            symbolId = p3.Item3;
                            searchType = p3.Item4;
                            existKeywords = p3.Item5;
                            // Only the six-item tuple shapes let the sender choose defaultFutType;
                            // the five-item shapes hard-code it to false.
                            bool defaultFutType = p3.Item6;

                            //開啟期貨搜尋視窗
                            List<SymbolType> symbolTypeList = new List<SymbolType>();
                            foreach (var symbolTypeStr in symbolType)
                            {
                                if (symbolTypeStr == SymbolType.OP_Fut.ToString())
                                {
                                    symbolTypeList.Add(SymbolType.OP_Fut);
                                }
                                else if (symbolTypeStr == SymbolType.OP_Opt.ToString())
                                {
                                    symbolTypeList.Add(SymbolType.OP_Opt);
                                }
                                else if (symbolTypeStr == SymbolType.OP_Spd.ToString())
                                {
                                    symbolTypeList.Add(SymbolType.OP_Spd);
                                }
                            }

                            ProductSelectorWindow productSelectorWindow = new ProductSelectorWindow(selectSymbolPlatform, _symbolInfoService,
                                    e.Guid, searchType, symbolText, symbolId, symbolTypeList, existKeywords, defaultFutType);
                            productSelectorWindow.Owner = Window.GetWindow(this);
                            productSelectorWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                            productSelectorWindow.ShowDialog();
                        }
                        //for search 報價using
                        else if (e.Args is Tuple<string, string, string, int, List<string>, bool> p4)
                        {
                            /* Tuple <歸屬SymbolType, 目前報價商品顯示, 目前報價商品內部, 目前報價商品, 指定索引商品, 使用方式>*/
                            //for search 報價using
                            //symbolType as symbolTypeList
                            List<string> symbolType = new List<string>();
                            string symbolText = "";
                            string symbolId = "";
                            int searchType = 0;
                            List<string> existKeywords = null;
                            symbolType.Add(p4.Item1);
                            symbolText = p4.Item2;
                            symbolId = p4.Item3;
                            searchType = p4.Item4;
                            existKeywords = p4.Item5;
                            bool defaultFutType = p4.Item6;

                            //開啟期貨搜尋視窗
                            List<SymbolType> symbolTypeList = new List<SymbolType>();
                            foreach (var symbolTypeStr in symbolType)
                            {
                                if (symbolTypeStr == SymbolType.OP_Fut.ToString())
                                {
                                    symbolTypeList.Add(SymbolType.OP_Fut);
                                }
                                else if (symbolTypeStr == SymbolType.OP_Opt.ToString())
                                {
                                    symbolTypeList.Add(SymbolType.OP_Opt);
                                }
                                else if (symbolTypeStr == SymbolType.OP_Spd.ToString())
                                {
                                    symbolTypeList.Add(SymbolType.OP_Spd);
                                }
                            }

                            ProductSelectorWindow productSelectorWindow = new ProductSelectorWindow(selectSymbolPlatform, _symbolInfoService,
                                    e.Guid, searchType, symbolText, symbolId, symbolTypeList, existKeywords, defaultFutType);
                            productSelectorWindow.Owner = Window.GetWindow(this);
                            productSelectorWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                            productSelectorWindow.ShowDialog();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures in parsing the tuple or building the dialog are logged here, and
                    // the event is otherwise ignored.
                    CommonLogs.Error(this, ex);
                }
            });
        }

        /// <summary>
        /// 開啟新的Tabpage
        /// </summary>
        /// <param name="obj"></param>
        private void OnOpenPage(object obj)
        {
            // A home page is opened only when no MDI child in PART_MdiContainer has IsPrepare ==
            // false. This includes the case where the container has no children at all, which also
            // leaves Count at 0.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    //比對是否存在ConfigFilePath是空的(是空的才顯示首頁), 
                    int Count = 0;
                    // The loop stops at the first child with IsPrepare false, so Count is only
                    // ever 0 or 1 and works as a found/not-found flag.
                    foreach (WPF.MDI.MdiChild mdiChild in PART_MdiContainer.Children)
                    {
                        if(mdiChild.IsPrepare == false)
                        {
                            Count++;
                            break;
                        }
                    }

                    //所有mdichild都包含config
                    if (Count == 0)
                    {
                        // OpenPage is called with an empty path and false, which in this handler
                        // stands for the default home page.
                        OpenPage("", false);
                    }
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }
            });
        }

        /// <summary>
        /// MdiChild改變焦點時, SelectedRegionWidget根據MdiChild Widget類別變化
        /// 因為可能開啟多視窗, 因此須多次訂閱
        /// </summary>
        /// <param name="obj">mdichild object</param>
        private void OnSetMdiChildFocus(object obj)
        {
            // This handler re-highlights entries in stackPanel_opendWidget to match the focused
            // MDI child. focus_mdichild_hashcode remembers the last focused child by its hash
            // code, so it decides between a full re-match (new child) and a lighter re-match (same
            // child again).
            try
            {
                EventPlatformArgs e = obj as EventPlatformArgs;
                if (e != null)
                {
                    if (e.Args is WPF.MDI.MdiChild child)
                    {
                        // A different hash code means focus moved to another child. The field is
                        // updated here, before the UI work is queued, so a second event for the
                        // same child takes the else branch below.
                        if (child.GetHashCode() != focus_mdichild_hashcode)
                        {
                            focus_mdichild_hashcode = child.GetHashCode();

                            //change opened widget highlight
                            this.Dispatcher.Invoke(() =>
                            {
                                try
                                {
                                    //set opened widget highlight
                                    {
                                        // The child's Title is the key into dict_StartUpParam. A
                                        // null or empty title, or one not in the dictionary,
                                        // leaves startUpParam as "", which then only matches items
                                        // whose StartUpParam is also "".
                                        string title = "";
                                        title = child.Title;

                                        //取得StartupParam
                                        string startUpParam = "";
                                        if (!string.IsNullOrEmpty(title) && dict_StartUpParam.ContainsKey(title))
                                        {
                                            startUpParam = dict_StartUpParam[title];
                                        }

                                        // Each OpenedWidgetItem has its highlight border shown or
                                        // collapsed, so at most the matching entries stay visible
                                        // and all others are hidden.
                                        foreach (var item in this.stackPanel_opendWidget.Children)
                                        {
                                            OpenedWidgetItem wItem = item as OpenedWidgetItem;

                                            if (wItem != null)
                                            {
                                                //fix open a custom page widget, and no child, so the selected region type is not set
                                                if (child.SelectedRegionType == null && child.RegionTypeList != null && child.RegionTypeList.Count > 0)
                                                {
                                                    // When no region is selected yet, the first entry of
                                                    // RegionTypeList is chosen. That gives the
                                                    // comparisons below a value to work with; with no
                                                    // selection and an empty or null list, every item is
                                                    // left as it is.
                                                    child.SelectedRegionType = child.RegionTypeList[0];
                                                }

                                                if (child.SelectedRegionType != null)
                                                {
                                                    // Items without a widget_title match on region type
                                                    // and startup parameter only. Items with a title
                                                    // must also have that title equal to child.Title.
                                                    // For example, an item with RegionType "X",
                                                    // StartUpParam "" and widget_title "T" is
                                                    // highlighted only while the focused child is titled
                                                    // "T" and its selected region type prints as "X".
                                                    if (string.IsNullOrEmpty(wItem.widget_title))
                                                    {
                                                        //check regiontype
                                                        if (wItem.RegionType == child.SelectedRegionType.ToString() && wItem.StartUpParam == startUpParam)
                                                        {
                                                            wItem.border_highlight.Visibility = Visibility.Visible;
                                                        }
                                                        else
                                                        {
                                                            wItem.border_highlight.Visibility = Visibility.Collapsed;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        //check regiontype
                                                        if (wItem.RegionType == child.SelectedRegionType.ToString() && wItem.StartUpParam == startUpParam && wItem.widget_title == child.Title)
                                                        {
                                                            wItem.border_highlight.Visibility = Visibility.Visible;
                                                        }
                                                        else
                                                        {
                                                            wItem.border_highlight.Visibility = Visibility.Collapsed;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CommonLogs.Error(this, ex);
                                }
                            });
                        }
                        else
                        {
                            // When the same child is focused again, highlighting is redone only
                            // for children with a non-empty RegionTypeGroup. This path does not
                            // compare StartUpParam, so items differing only in startup parameter
                            // are treated alike.
                            if (!string.IsNullOrEmpty(child.RegionTypeGroup))
                            {
                                //change opened widget highlight
                                this.Dispatcher.Invoke(() =>
                                {
                                    try
                                    {
                                        //set opened widget highlight
                                        {
                                            foreach (var item in this.stackPanel_opendWidget.Children)
                                            {
                                                OpenedWidgetItem wItem = item as OpenedWidgetItem;

                                                if (wItem != null)
                                                {
                                                    //先提早選擇list中的第一筆當作currentRegionType, 避免mdichild改變選定values
                                                    if (child.SelectedRegionType == null)
                                                    {
                                                        // Unlike the new-focus branch, this path reads
                                                        // RegionTypeList[0] without checking the list first.
                                                        child.SelectedRegionType = child.RegionTypeList[0];
                                                    }

                                                    if (string.IsNullOrEmpty(wItem.widget_title))
                                                    {
                                                        //check regiontype
                                                        if (wItem.RegionType == child.SelectedRegionType.ToString())
                                                        {
                                                            wItem.border_highlight.Visibility = Visibility.Visible;
                                                        }
                                                        else
                                                        {
                                                            wItem.border_highlight.Visibility = Visibility.Collapsed;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        //check regiontype
                                                        if (wItem.RegionType == child.SelectedRegionType.ToString() && wItem.widget_title == child.Title)
                                                        {
                                                            wItem.border_highlight.Visibility = Visibility.Visible;
                                                        }
                                                        else
                                                        {
                                                            wItem.border_highlight.Visibility = Visibility.Collapsed;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        CommonLogs.Error(this, ex);
                                    }
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 關閉單一明細
        /// </summary>
        /// <param name="obj"></param>
        private void OnCloseWidget(object obj)
        {
            // This handler closes one widget. Args must be a Dictionary<string, object> that may
            // carry the keys RegionType, FrameworkElement, WidgetTitle and MdiChildTitle. Missing
            // or null entries fall back to "" (or null for the element).
            try
            {
                EventPlatformArgs e = obj as EventPlatformArgs;
                if (e != null)
                {
                    Dictionary<string, object> _param = e.Args as Dictionary<string, object>;

                    //find regionType and widget
                    if (_param != null)
                    {
                        string RegionType = "";
                        FrameworkElement content = null;
                        string WidgetTitle = "";
                        string MdiChildTitle = "";

                        // Non-null values are turned into strings with ToString, so any object
                        // type is accepted for the text keys.
                        if (_param.ContainsKey("RegionType") && _param["RegionType"] != null)
                        {
                            RegionType = _param["RegionType"].ToString();
                        }

                        if (_param.ContainsKey("FrameworkElement"))
                        {
                            content = _param["FrameworkElement"] as FrameworkElement;
                        }

                        if (_param.ContainsKey("WidgetTitle") && _param["WidgetTitle"] != null)
                        {
                            WidgetTitle = _param["WidgetTitle"].ToString();
                        }

                        if (_param.ContainsKey("MdiChildTitle") && _param["MdiChildTitle"] != null)
                        {
                            MdiChildTitle = _param["MdiChildTitle"].ToString();
                        }

                        // The startup parameter is found through the MDI child's title. It is
                        // appended to the region type to form the dict_RegionTypeView key, so
                        // region "R" in a child whose parameter is "P" is stored under "RP";
                        // without a mapping the key is just "R".
                        string startupParam = "";
                        if (dict_StartUpParam.ContainsKey(MdiChildTitle) && dict_StartUpParam[MdiChildTitle] != null)
                        {
                            startupParam = dict_StartUpParam[MdiChildTitle];
                        }

                        // Nothing is removed unless both a region type and an element were
                        // supplied. The opened-widget list update is queued with BeginInvoke, so
                        // it runs later on the UI thread after this handler returns.
                        if (!string.IsNullOrEmpty(RegionType) && content != null)
                        {
                            // OnResolveWidget always records the real resolved element, not the
                            // TempWidget wrapper. So when the closing element is not found
                            // directly, the code below looks for the TempWidget's RealContent
                            // instead.
                            if (dict_RegionTypeView[RegionType + startupParam].Contains(content))
                            {
                                //close widget
                                dict_RegionTypeView[RegionType + startupParam].Remove(content);
                            }
                            else
                            {
                                //check Tempview widget transfer
                                TempWidget tempWidget = content as TempWidget;

                                // A TempWidget is the wrapper created for tabs added without
                                // selection. Removing its RealContent keeps dict_RegionTypeView in
                                // step with what OnResolveWidget added.
                                if (tempWidget != null)
                                {
                                    if (dict_RegionTypeView[RegionType + startupParam].Contains(tempWidget.RealContent))
                                    {
                                        //close widget
                                        dict_RegionTypeView[RegionType + startupParam].Remove(tempWidget.RealContent);
                                    }
                                }
                            }

                            //find opened widget item, and remove it
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                            {
                                //close widget, and remove it from opened widget
                                UpdateOpenedWidgetItem(MdiChildTitle, RegionType, null, WidgetTitle);
                            }));

                        }
                    }


                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 關閉MdiChild
        /// </summary>
        /// <param name="obj"></param>
        private void OnCloseMdiChild(object obj)
        {
            // This handler closes a whole MDI child. Every widget it holds is removed from
            // dict_RegionTypeView for each region type recorded in its Tag, and each of those
            // region types is dropped from the opened-widget list.
            try
            {
                EventPlatformArgs e = obj as EventPlatformArgs;
                if (e != null)
                {
                    if (e.Args is WPF.MDI.MdiChild mdiChild)
                    {
                        //note: 2024.04.01 add for 當所有明細個別關閉時, 再點x關閉視窗時, mdichild_closing會執行兩次, 所以須減訂閱再訂閱讓他始終為一次
                        mdiChild.Closing -= MdiChild_Closing;

                        // The Closing handler is detached before this Invoke runs, so later closes
                        // of this child do not call MdiChild_Closing again through that
                        // subscription.
                        this.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                string title = mdiChild.Title;

                                //認定在widgetsToTabConveter時, 將title取代掉, 所以可拿來判定setting
                                string startUpParam = "";
                                // A title not found in dict_StartUpParam gives an empty parameter,
                                // so keys are formed from the region type alone.
                                if (dict_StartUpParam.ContainsKey(title))
                                {
                                    startUpParam = dict_StartUpParam[title];
                                }

                                int count = mdiChild.ItemsSource.Count;
                                // The loop relies on Tag holding a List<MenuContext>. Any other
                                // Tag value makes menuContexts null, and the resulting exception
                                // is caught and logged below without any removals.
                                List<MenuContext> menuContexts = mdiChild.Tag as List<MenuContext>;
                                foreach (var item in menuContexts)
                                {
                                    string RegionType = item.RegionType.ToString();
                                    // Every element in the child is checked against every recorded
                                    // region type. An element matches only the key it was stored
                                    // under, and the other keys simply find nothing to remove.
                                    foreach (FrameworkElement content in mdiChild.ItemsSource)
                                    {
                                        if (dict_RegionTypeView[RegionType + startUpParam].Contains(content))
                                        {
                                            dict_RegionTypeView[RegionType + startUpParam].Remove(content);
                                        }
                                        else
                                        {
                                            //check Tempview widget transfer
                                            TempWidget tempWidget = content as TempWidget;

                                            if (tempWidget != null)
                                            {
                                                if (dict_RegionTypeView[RegionType + startUpParam].Contains(tempWidget.RealContent))
                                                {
                                                    dict_RegionTypeView[RegionType + startUpParam].Remove(tempWidget.RealContent);
                                                }
                                            }
                                        }
                                    }

                                    // The opened-widget update is called once per region type,
                                    // with the child's title and an empty widget title, instead of
                                    // once per element.
                                    UpdateOpenedWidgetItem(title, RegionType, null, "");
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 用來重新resolve widget
        /// </summary>
        /// <param name="obj"></param>
        private void OnResolveWidget(object obj) //EventPlatformArgs RegionType, ResolveWidgetData data
        {
            // This handler builds a widget described by ResolveWidgetData. AddType OnlyAdd
            // resolves it and publishes it to be added as a tab. AddType MdiChild resolves it and
            // hosts it in a new MDI child window, which may be detached. Any other AddType does
            // nothing.
            try
            {
                EventPlatformArgs e = obj as EventPlatformArgs;
                if (e != null)
                {
                    if (e.Args is ResolveWidgetData data)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                string strUpParam = data.StartUpParam;
                                // click_menuItem_startUpParam is shared with the rest of the class
                                // and is overwritten by every resolve request, not only menu
                                // clicks.
                                click_menuItem_startUpParam = strUpParam;

                                if (data.AddType == WPF.MDI.AddTabMode.OnlyAdd) //complete for tabpage
                                {
                                    // The start time feeds CalcTimeSpent in the debug log, which
                                    // records how long the container took to resolve the widget.
                                    DateTime _dtStart = DateTime.Now;
                                    CommonLogs.Debug(this, "[OnResolveWidget] Resolve start " + data.MenuContext.RegionType?.ToString());
                                    // The region type is passed to the container's Resolve. The
                                    // result is used only if it is a FrameworkElement; otherwise
                                    // the null path is logged and nothing else happens in this
                                    // branch.
                                    FrameworkElement fe_Content = WidgetsContainerModule.ContainerProvider.Resolve(data.MenuContext.RegionType) as FrameworkElement;
                                    if (fe_Content != null)
                                    {
                                        CommonLogs.Debug(this, "[OnResolveWidget] Resolve end " + data.MenuContext.RegionType?.ToString() + " HashCode=" + fe_Content.GetHashCode() + CalcTimeSpent(_dtStart));
                                        // The startup parameter is stored by the element's hash
                                        // code, so later code that only has the element can
                                        // recover which parameter it was resolved with.
                                        dict_hashCode_startUpParam[fe_Content.GetHashCode()] = strUpParam;

                                        //for 保持象限<圓餅圖(highchart)>軟體繪圖方式
                                        Common.SetRenderModeSoftwareOnly(fe_Content);

                                        // The meaning of the leading 1 passed to SendProfileData
                                        // is defined elsewhere; this branch and the MdiChild
                                        // branch both pass it with the control name and hash code.
                                        SendProfileData(1, data.MenuContext.ControlName, fe_Content.GetHashCode(), "");
                                    }
                                    else
                                    {
                                        CommonLogs.Debug(this, "[OnResolveWidget] Resolve end " + data.MenuContext.RegionType?.ToString() + " --> NULL");
                                    }

                                    // The Tag is used as the tab title and is only filled when it
                                    // is null or prints as empty. The order of choices is
                                    // data.TabTitle, then the title stored for region + startup
                                    // parameter, then the title for the region alone, then
                                    // MenuContext.WindowTitle. For example, with no TabTitle,
                                    // region "R", parameter "P" and only "R" present in
                                    // dict_regionType_title, the Tag becomes
                                    // dict_regionType_title["R"].
                                    if (fe_Content != null)
                                    {
                                        //設定tag
                                        if (fe_Content.Tag == null || string.IsNullOrEmpty(fe_Content.Tag.ToString()))
                                        {
                                            if (!string.IsNullOrEmpty(data.TabTitle))
                                            {
                                                fe_Content.Tag = data.TabTitle;
                                            }
                                            else if (dict_regionType_title.ContainsKey(data.MenuContext.RegionType.ToString() + strUpParam))
                                            {
                                                fe_Content.Tag = dict_regionType_title[data.MenuContext.RegionType.ToString() + strUpParam];
                                            }
                                            else if (dict_regionType_title.ContainsKey(data.MenuContext.RegionType.ToString()))
                                            {
                                                fe_Content.Tag = dict_regionType_title[data.MenuContext.RegionType.ToString()];
                                            }
                                            else
                                            {
                                                fe_Content.Tag = data.MenuContext.WindowTitle;
                                            }
                                        }

                                        {
                                            {
                                                //(1)create widget parameter
                                                AddWidgetData arg = new AddWidgetData
                                                {
                                                    Widget = fe_Content,
                                                    Guid = data.Guid,
                                                    MenuContext = data.MenuContext
                                                };
                                                // NeedSelectAfterAdd carries IsSelect through to the
                                                // receiver of the add event.
                                                arg.NeedSelectAfterAdd = data.IsSelect;

                                                TempWidget tempWidget = null;
                                                // A tab added without selection gets a TempWidget
                                                // wrapping the real element. The wrapper carries the
                                                // title, the sending MDI window and the widget
                                                // arguments, so they can be applied when the tab is
                                                // used later. A selected tab receives its parameters
                                                // right away instead.
                                                if (data.IsSelect == false)
                                                {
                                                    tempWidget = new TempWidget(fe_Content, data.MenuContext);
                                                    tempWidget.Tag = fe_Content.Tag;

                                                    if (!string.IsNullOrEmpty(data.TabTitle))
                                                    {
                                                        tempWidget.Tag = data.TabTitle;
                                                    }

                                                    // An explicit TabTitle overrides the Tag copied from
                                                    // the element, and TabTitle is then taken from
                                                    // whichever Tag won.
                                                    tempWidget.TabTitle = tempWidget.Tag.ToString();
                                                    tempWidget.MdiWindow = e.Sender;
                                                    tempWidget.WidgetArgs = data.WidgetArgs;

                                                    arg.Widget = tempWidget;
                                                }
                                                else
                                                {
                                                    // Widgets implementing IAddNewTabWidget receive
                                                    // data.WidgetArgs when present. Otherwise they
                                                    // receive the whole ResolveWidgetData.
                                                    IAddNewTabWidget content = fe_Content as IAddNewTabWidget;

                                                    if (content != null)
                                                    {
                                                        if (data.WidgetArgs != null)
                                                        {
                                                            content.SetNewTabParameter(e.Sender as IMdiWindow, data.WidgetArgs);
                                                        }
                                                        else if (data != null)
                                                        {
                                                            content.SetNewTabParameter(e.Sender as IMdiWindow, data);
                                                        }
                                                    }
                                                }

                                                //(2)addwidgettomdi
                                                EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, data.Guid);
                                                eventPlatformArgs.Args = arg;
                                                // The tab is not created here. The add request,
                                                // carrying either the element or its TempWidget, is
                                                // published on addWidgetToMdiEventPlatform for a
                                                // subscriber to act on.
                                                addWidgetToMdiEventPlatform.Publish(eventPlatformArgs);

                                                var currentRegionType = data.MenuContext.RegionType.ToString();
                                                // The real element, not the wrapper, is recorded
                                                // under region + startup parameter. The close
                                                // handlers depend on this when they fall back to
                                                // TempWidget.RealContent.
                                                dict_RegionTypeView[currentRegionType + strUpParam].Add(fe_Content);

                                                // resolve widget沒有指定在新視窗時 才新增在 opened widget
                                                if (!data.IsDetach)
                                                {
                                                    // The opened-widget list gets the wrapper when one
                                                    // exists, so its entry refers to the object actually
                                                    // placed in the tab.
                                                    if (tempWidget == null)
                                                    {
                                                        UpdateOpenedWidgetItem(click_menuItem_title, currentRegionType, fe_Content);
                                                    }
                                                    else
                                                    {
                                                        UpdateOpenedWidgetItem(click_menuItem_title, currentRegionType, tempWidget);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (data.AddType == WPF.MDI.AddTabMode.MdiChild)
                                {
                                    {
                                        //1.publish widget can be attached
                                        FrameworkElement fe_Content = WidgetsContainerModule.ContainerProvider.Resolve(data.MenuContext.RegionType) as FrameworkElement;

                                        //保留增加訂閱時會resolve item的startupparameter
                                        dict_hashCode_startUpParam[fe_Content.GetHashCode()] = strUpParam;
                                        // In this branch the resolved element is used without a
                                        // null check. Its startup parameter is recorded by hash
                                        // code, just as in the OnlyAdd branch.
                                        SendProfileData(1, data.MenuContext.ControlName, fe_Content.GetHashCode(), "");

                                        //2.create new windowpage
                                        WPF.MDI.MdiChild mdiChild = new WPF.MDI.MdiChild();
                                        // Each new MDI child takes isChildWindow from the control
                                        // and is hooked to the shared Closing and Loaded handlers.
                                        // OnCloseMdiChild later detaches Closing.
                                        mdiChild.IsChildWindow = isChildWindow;
                                        mdiChild.Closing += MdiChild_Closing;
                                        mdiChild.Loaded += MdiChild_Loaded;

                                        //for record widgets
                                        List<MenuContext> list = new List<MenuContext>();
                                        list.Add(data.MenuContext);

                                        // The single MenuContext list records which widgets the
                                        // child holds, and the startup parameter goes to
                                        // SetMdiChildProperty with it.
                                        SetMdiChildProperty(mdiChild, list, strUpParam);

                                        //(3)設定window大小
                                        double screenScale = Common.GetScreenScale1();

                                        if (data.MenuContext.MinWidth > 0)
                                        {
                                            //MinWidth設定, 當desiredSize(實際大小)大於設定的大小時, 視窗大小會以實際大小顯示, 例如行情, 而SE的視窗使用setting的大小即可用minheight和minwidth去控管
                                            mdiChild.MinWidth = data.MenuContext.MinWidth;
                                        }

                                        if (data.MenuContext.MinHeight > 0)
                                        {
                                            mdiChild.MinHeight = data.MenuContext.MinHeight;
                                        }

                                        mdiChild.MinWidth = 100;
                                        mdiChild.MinHeight = 100;

                                        //(1)add mdichild to mdi
                                        PART_MdiContainer.Children.Add(mdiChild);

                                        //(2)add elements
                                        if (fe_Content.Tag == null)
                                        {
                                            // This fallback only fills a null Tag, and only from
                                            // dict_regionType_title. Unlike the OnlyAdd branch, it
                                            // never uses TabTitle or WindowTitle.
                                            if (dict_regionType_title.ContainsKey(data.MenuContext.RegionType.ToString() + strUpParam))
                                            {
                                                fe_Content.Tag = dict_regionType_title[data.MenuContext.RegionType.ToString() + strUpParam];
                                            }
                                            else if (dict_regionType_title.ContainsKey(data.MenuContext.RegionType.ToString()))
                                            {
                                                fe_Content.Tag = dict_regionType_title[data.MenuContext.RegionType.ToString()];
                                            }
                                        }

                                        // AddContent receives the MenuContext along with the
                                        // element.
                                        mdiChild.AddContent(fe_Content, data.MenuContext);

                                        //for 期貨一鍵換月使用                                    
                                        IAddNewTabWidget content = fe_Content as IAddNewTabWidget;

                                        // Parameters are passed the same way as in the OnlyAdd
                                        // branch: WidgetArgs first, otherwise the whole
                                        // ResolveWidgetData.
                                        if (content != null)
                                        {
                                            if (data.WidgetArgs != null)
                                            {
                                                content.SetNewTabParameter(e.Sender as IMdiWindow, data.WidgetArgs);
                                            }
                                            else if (data != null)
                                            {
                                                content.SetNewTabParameter(e.Sender as IMdiWindow, data);
                                            }
                                        }

                                        // The Contains check keeps the element from being recorded
                                        // twice under the same key.
                                        if (dict_RegionTypeView[data.MenuContext.RegionType.ToString() + strUpParam].Contains(fe_Content) == false)
                                        {
                                            dict_RegionTypeView[data.MenuContext.RegionType.ToString() + strUpParam].Add(fe_Content);
                                        }

                                        // Detached widgets are not listed among opened widgets, in
                                        // either branch.
                                        if (!data.IsDetach)
                                        {
                                            UpdateOpenedWidgetItem(click_menuItem_title, data.MenuContext.RegionType.ToString(), fe_Content);
                                        }

                                        if (data.IsDetach)
                                        {
                                            // A detached child needs its Container. It is set to
                                            // PART_MdiContainer only if nothing assigned one
                                            // already.
                                            if (mdiChild.Container == null)
                                            {
                                                mdiChild.Container = PART_MdiContainer;
                                            }

                                            //增加參數for設定winform size
                                            var _size = GetMenuContextSize(data.MenuContext);
                                            CommonLogs.Debug(this, "[OnResolveWidget] call AddDetachWindow _size=" + _size.ToString());
                                            // The detached window size comes from
                                            // GetMenuContextSize, so a size saved in the user
                                            // settings file overrides the menu defaults. Topmost
                                            // and multiScreenVertical are passed through
                                            // unchanged.
                                            mdiChild.AddDetachWindow(false, data.Topmost, _size.Width, _size.Height, -1, -1, null, true, multiScreenVertical);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        //get size from usersetting.ini, if not exist, use menuContext size
        private Size GetMenuContextSize(MenuContext menuContext)
        {
            // The size starts at 0×0 and is filled from the MenuContext. A null MenuContext always
            // ends as 100×100, since the zero width and height both fail the checks that follow.
            Size _size = new Size(0, 0);
            if (menuContext != null)
            {
                _size.Width = menuContext.Width;
                _size.Height = menuContext.Height;

                CommonLogs.Debug(this, "[GetMenuContextSize] " + menuContext.ControlName + " menuContext.Width=" + menuContext.Width + " menuContext.Height=" + menuContext.Height);

                // Both values are read from the section named after ControlName in the user
                // settings file, with "" as the default. Only when both Width and Height parse as
                // doubles do they replace the MenuContext size. For example, Width "800" with an
                // empty Height keeps both MenuContext values.
                try
                {
                    //read from usersetting.ini based on menucontext
                    string width = TCoreAPI.Util.ReadString(menuContext.ControlName, "Width", "", UserSettingINI, "utf-8");
                    string height = TCoreAPI.Util.ReadString(menuContext.ControlName, "Height", "", UserSettingINI, "utf-8");

                    double pWidth;
                    double pHeight;

                    //if parse success assign to size
                    if (double.TryParse(width, out pWidth) && double.TryParse(height, out pHeight))
                    {
                        CommonLogs.Debug(this, "[GetMenuContextSize] " + menuContext.ControlName + " from UserSetting.ini Width=" + width + " Height=" + height);
                        _size.Width = pWidth;
                        _size.Height = pHeight;
                    }
                }
                catch (Exception)
                {
                    //error handle 
                    _size.Width = menuContext.Width;
                    // If reading the file throws, the MenuContext size is restored, so a partial
                    // result is never returned.
                    _size.Height = menuContext.Height;
                }


                //not preseted from usersetting.ini
                if (_size.Width <= 0)
                {
                    _size.Width = menuContext.Width;

                    CommonLogs.Debug(this, "[GetMenuContextSize] " + menuContext.ControlName + " Width<=0 --> change Width=" + _size.Width);
                }

                if (_size.Height <= 0)
                {
                    _size.Height = menuContext.Height;

                    CommonLogs.Debug(this, "[GetMenuContextSize] " + menuContext.ControlName + " Height<=0 --> change Height=" + _size.Height);
                }
            }
            else
            {
                if (_size.Width <= 0)
                {
                    _size.Width = 100;
                }

                if (_size.Height <= 0)
                {
                    _size.Height = 100;
                }

                CommonLogs.Debug(this, "[GetMenuContextSize] menuContext is null --> Width=" + _size.Width + " Height=" + _size.Height);
            }

            // The caller logs this size and passes it to AddDetachWindow as the detached window's
            // width and height.
            return _size;
        }
    }
}
