/*
 * Builds and runs the right-click menu on each tab of this MDI child's tab control.
 * CreateTabItemContextMenu gives each TabItem one menu, and every entry's Tag holds a tuple of
 * that TabItem and an action key, which the shared handler Mi_Click switches on. Colour actions
 * save the chosen colours in dict_tabItemColorStatus, and custom names go into dict_customHeader.
 * Both dictionaries are keyed by the tab's real content, with any ITempWidget wrapper unwrapped.
 * PART_TabControl_SelectionChanged_UpdateColor repaints every tab from those records, picking the
 * selected or unselected pair. Item_Loaded wires the mouse, drag and drop handlers and the menu
 * once a tab's container exists.
 */
using I4Framework;
using static I4Framework.Define;
using Prism.Ioc;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using UserControl = System.Windows.Controls.UserControl;

namespace WPF.MDI
{
    public partial class MdiChild : Control, IMdiWindow
    {
        /// <summary>
        /// 标签页右键菜单
        /// </summary>
        private void CreateTabItemContextMenu(TabItem tabItem)
        {
            // The menu is built only once per TabItem. A tab that already has one keeps it, so
            // calling this again after a copy or a style switch adds no second menu and no second
            // set of Click handlers.
            if (tabItem.ContextMenu == null)
            {
                FrameworkElement content = tabItem.Content as FrameworkElement;
                // A tab may host an ITempWidget wrapper. The colour record is keyed by its
                // RealContent so the key matches the lookups in Mi_Click and in the repaint
                // handler, which unwrap the same way.
                ITempWidget iTempWidget = content as ITempWidget;
                if (iTempWidget != null)
                {
                    content = iTempWidget.RealContent;
                }
                // A default record is made only for content that has none yet, so colours already
                // chosen survive when a new container gets a menu. If content is null no record is
                // made, and every colour action then does nothing for this tab.
                if (content != null && !dict_tabItemColorStatus.ContainsKey(content))
                {
                    dict_tabItemColorStatus[content] = new TabItemColorStatus();
                }

                // Each entry's Tag carries the owning tab and an action key. Mi_Click matches
                // these key strings against its case labels, so both places must spell them the
                // same.
                ContextMenu cm = new ContextMenu();

                MenuItem mi_change_name = new MenuItem();
                // Each header comes from Func.GetResource, called with a resource key and a
                // default text, and is turned into a string. Every entry uses font size 13.
                mi_change_name.Header = Func.GetResource("WidgetsContainer.Tab.ChangeInstrument", "切换合约").ToString();
                Tuple<TabItem, string> dataTuple = new Tuple<TabItem, string>(tabItem, "change");
                mi_change_name.FontSize = 13;
                mi_change_name.Tag = dataTuple;
                mi_change_name.Click += Mi_Click;
                cm.Items.Add(mi_change_name);



                MenuItem mi_copyTab = new MenuItem();
                mi_copyTab.Header = Func.GetResource("WidgetsContainer.Tab.CopyTab", "复制当前页签").ToString();
                dataTuple = new Tuple<TabItem, string>(tabItem, "copy");
                mi_copyTab.FontSize = 13;
                mi_copyTab.Tag = dataTuple;
                mi_copyTab.Click += Mi_Click;
                cm.Items.Add(mi_copyTab);

                // This entry is only the parent of the colour submenu. It has no Click handler, so
                // clicking it just opens its three children, which do the work.
                MenuItem mi_tabColor = new MenuItem();
                mi_tabColor.Header = Func.GetResource("WidgetsContainer.Tab.TabColor", "页签颜色").ToString();
                dataTuple = new Tuple<TabItem, string>(tabItem, "color");
                mi_tabColor.FontSize = 13;
                mi_tabColor.Tag = dataTuple;
                mi_tabColor.IsCheckable = false;
                cm.Items.Add(mi_tabColor);

                MenuItem mi_tabForegroundColor = new MenuItem();
                mi_tabForegroundColor.Header = Func.GetResource("WidgetsContainer.Tab.TabForeground", "设置文字颜色").ToString();
                dataTuple = new Tuple<TabItem, string>(tabItem, "foreground");
                mi_tabForegroundColor.FontSize = 13;
                mi_tabForegroundColor.Tag = dataTuple;
                mi_tabForegroundColor.Click += Mi_Click;
                // The text colour, tab background and reset entries are added to the colour
                // submenu, not to the top-level menu.
                mi_tabColor.Items.Add(mi_tabForegroundColor);

                MenuItem mi_tabBackgroundColor = new MenuItem();
                mi_tabBackgroundColor.Header = Func.GetResource("WidgetsContainer.Tab.TabBackground", "设置页签底色").ToString();
                dataTuple = new Tuple<TabItem, string>(tabItem, "background");
                mi_tabBackgroundColor.FontSize = 13;
                mi_tabBackgroundColor.Tag = dataTuple;
                mi_tabBackgroundColor.Click += Mi_Click;
                mi_tabColor.Items.Add(mi_tabBackgroundColor);

                MenuItem mi_tabColorReset = new MenuItem();
                mi_tabColorReset.Header = Func.GetResource("WidgetsContainer.Tab.TabResetColor", "清除页签颜色").ToString();
                dataTuple = new Tuple<TabItem, string>(tabItem, "resetcolor");
                mi_tabColorReset.FontSize = 13;
                mi_tabColorReset.Tag = dataTuple;
                mi_tabColorReset.Click += Mi_Click;
                mi_tabColor.Items.Add(mi_tabColorReset);

                MenuItem mi_tabRename = new MenuItem();
                mi_tabRename.Header = Func.GetResource("WidgetsContainer.Tab.RenameTab", "修改页签名称").ToString();
                dataTuple = new Tuple<TabItem, string>(tabItem, "rename");
                mi_tabRename.FontSize = 13;
                mi_tabRename.Tag = dataTuple;
                mi_tabRename.Click += Mi_Click;
                cm.Items.Add(mi_tabRename);

                MenuItem mi_tabRawName = new MenuItem();
                mi_tabRawName.Header = Func.GetResource("WidgetsContainer.Tab.RestoreTabName", "还原页签名称").ToString();
                dataTuple = new Tuple<TabItem, string>(tabItem, "restore");
                mi_tabRawName.FontSize = 13;
                mi_tabRawName.Tag = dataTuple;
                mi_tabRawName.Click += Mi_Click;
                cm.Items.Add(mi_tabRawName);

                MenuItem mi_removeTab = new MenuItem();
                mi_removeTab.Header = Func.GetResource("WidgetsContainer.Tab.RemoveTab", "移除页签").ToString();
                dataTuple = new Tuple<TabItem, string>(tabItem, "remove");
                mi_removeTab.FontSize = 13;
                mi_removeTab.Tag = dataTuple;
                mi_removeTab.Click += Mi_Click;
                cm.Items.Add(mi_removeTab);

                MenuItem mi_detachTab = new MenuItem();
                mi_detachTab.Header = Func.GetResource("WidgetsContainer.Tab.BreakOutTab", "独立页签").ToString();
                dataTuple = new Tuple<TabItem, string>(tabItem, "split");
                mi_detachTab.FontSize = 13;
                mi_detachTab.Tag = dataTuple;
                mi_detachTab.Click += Mi_Click;
                cm.Items.Add(mi_detachTab);

                MenuItem mi_multiLine = new MenuItem();
                mi_multiLine.Header = Func.GetResource("WidgetsContainer.Tab.AddTabRow", "增加页签显示行数").ToString();
                dataTuple = new Tuple<TabItem, string>(tabItem, "multiline");
                mi_multiLine.FontSize = 13;
                mi_multiLine.Tag = dataTuple;
                mi_multiLine.Click += Mi_Click;
                cm.Items.Add(mi_multiLine);

                MenuItem mi_singleLine = new MenuItem();
                mi_singleLine.Header = Func.GetResource("WidgetsContainer.Tab.RemoveTabRow", "减少页签显示行数").ToString();
                dataTuple = new Tuple<TabItem, string>(tabItem, "singleline");
                mi_singleLine.FontSize = 13;
                mi_singleLine.Tag = dataTuple;
                mi_singleLine.Click += Mi_Click;
                cm.Items.Add(mi_singleLine);

                // The menu is attached before Cm_Opened is subscribed. A tab that already had a
                // menu skips this whole block, so Cm_Opened is subscribed once per menu.
                tabItem.ContextMenu = cm;
                cm.Opened += Cm_Opened;

            }
        }

        /// <summary>
        /// Shared Click handler for every entry. Tags that are not a (TabItem, string) tuple are
        /// ignored. It resolves two views of the tab's content. mdiChildContent is the element
        /// actually in the tab, possibly a wrapper, and it is used for the title tag, copying and
        /// removal. content is the unwrapped real content, and it is used as the key into the
        /// colour and custom-header dictionaries.
        /// </summary>
        private void Mi_Click(object sender, RoutedEventArgs e)
        {
            Tuple<TabItem, string> data = (sender as MenuItem).Tag as Tuple<TabItem, string>;
            if (data != null)
            {
                TabItem item = data.Item1;
                string resultType = data.Item2;
                FrameworkElement mdiChildContent = item.Content as FrameworkElement;
                FrameworkElement content = item.Content as FrameworkElement;
                if (mdiChildContent is ITempWidget)
                {
                    content = (mdiChildContent as ITempWidget).RealContent;
                }
                switch (resultType)
                {
                    // Acts only when a mask content exists. It shows the mask, and if the mask
                    // implements IMdiChildAppendContent it sets IsAddNewTab to false, resets its
                    // state and gives it focus.
                    case "change":
                        {
                            if (this.MaskContent != null)
                            {
                                IsMask = true;
                                IMdiChildAppendContent append = MaskContent as IMdiChildAppendContent;
                                if (append != null)
                                {
                                    append.IsAddNewTab = false;
                                    append.ResetState();
                                    append.SetFocus();
                                }
                            }
                        }
                        break;
                    case "copy": //复制页签：将当前页签复制为新标签
                        {
                            // Copying first asks for a new tab with the same tag title in OnlyAdd
                            // mode. It then moves the source widget's settings string into that
                            // new tab. ITempWidget is tried before IMasterWidget.
                            SendAddNewTab(null, mdiChildContent.Tag.ToString(), false, AddTabMode.OnlyAdd);

                            string SettingString = "";
                            ITempWidget tempWidgetInstance = mdiChildContent as Puzzle.Predefine.Interfaces.ITempWidget;
                            if (tempWidgetInstance is ITempWidget)
                            {
                                SettingString = tempWidgetInstance.GetSettingString();
                            }
                            else
                            {
                                IMasterWidget masterWidgetBase = mdiChildContent as IMasterWidget;
                                if (masterWidgetBase is IMasterWidget)
                                {
                                    SettingString = masterWidgetBase.GetSettingString();
                                }
                            }


                            // When the source has no settings string, or is neither kind of
                            // widget, nothing is moved and the new tab keeps its own settings.
                            if (!string.IsNullOrEmpty(SettingString))
                            {
                                // Runs at ContextIdle priority so the tab added above has time to
                                // be generated. ContainerFromItem returns null for an item that
                                // does not have a TabItem container yet. SettingString is captured
                                // by the closure.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                   {
                                       try
                                       {
                                           // The copy is taken to be the last entry in
                                           // ItemsSource. On an empty source Last() throws, and
                                           // the outer catch logs that.
                                           var addnewContent = ItemsSource.Last();
                                           if (addnewContent != null)
                                           {
                                               TabItem addItem = PART_TabControl.ItemContainerGenerator.ContainerFromItem(addnewContent) as TabItem;
                                               if (addItem != null)
                                               {
                                                   // Gives the new container its menu right away. The
                                                   // null-menu check in CreateTabItemContextMenu keeps
                                                   // it at one menu if Item_Loaded also runs for this
                                                   // tab.
                                                   CreateTabItemContextMenu(addItem);
                                               }
                                               ITempWidget newTempWidgetInstance = addnewContent as ITempWidget;
                                               if (newTempWidgetInstance != null)
                                               {
                                                   try
                                                   {
                                                       // An exception while applying the settings is caught
                                                       // here and never reaches the logger below. The
                                                       // copied tab then keeps whatever state it already
                                                       // had.
                                                       newTempWidgetInstance.SetSettingString(SettingString);
                                                   }
                                                   catch (Exception ex)
                                                   {
                                                   }
                                               }
                                               else
                                               {
                                                   IMasterWidget newMasterWidgetBase = addnewContent as IMasterWidget;
                                                   if (newMasterWidgetBase != null)
                                                   {
                                                       try
                                                       {
                                                           // Same handling as the ITempWidget branch, for
                                                           // IMasterWidget content.
                                                           newMasterWidgetBase.SetSettingString(SettingString);
                                                       }
                                                       catch (Exception ex)
                                                       {
                                                       }
                                                   }
                                               }
                                           }
                                       }
                                       catch (Exception ex)
                                       {
                                           // Failures anywhere else in the deferred copy step go
                                           // to the system log with the message and stack trace.
                                           Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                       }
                                   }));
                            }
                            break;
                        }
                    // Works only for content that has a colour record. Tabs whose content was null
                    // when the menu was built are skipped.
                    case "background":
                        {
                            if (content != null && dict_tabItemColorStatus.ContainsKey(content))
                            {
                                if (PART_TabControl != null)
                                {
                                    // Removing the handler before adding it keeps exactly one
                                    // subscription no matter how many colour changes are made.
                                    // Without the removal, each change would add another repaint
                                    // per selection change.
                                    PART_TabControl.SelectionChanged -= PART_TabControl_SelectionChanged_UpdateColor;
                                    PART_TabControl.SelectionChanged += PART_TabControl_SelectionChanged_UpdateColor;
                                }
                                //更换页签颜色
                                Brush oldBackground = item.Background.Clone();
                                // Snapshots of the current brushes are taken and frozen so they
                                // stay unchanged while the dialog is open. They are used to
                                // restore the tab if the dialog is cancelled.
                                Brush oldForeground = item.Foreground.Clone();
                                // Freeze is called only when CanFreeze is true, because freezing a
                                // brush that cannot be frozen throws.
                                if (oldBackground.CanFreeze) oldBackground.Freeze();
                                if (oldForeground.CanFreeze) oldForeground.Freeze();
                                //如果冻结 则克隆
                                if (item.Background.IsFrozen)
                                {
                                    // A frozen brush cannot be changed, and the picker below is
                                    // bound to this brush's Color. A frozen background is
                                    // therefore swapped for a modifiable clone first.
                                    item.Background = item.Background.Clone();
                                }
                                ColorPickerWindow colorPickerWindow = new ColorPickerWindow()
                                {
                                    Owner = Window.GetWindow(this),
                                    Title = Func.GetResource("WidgetsContainer.Tab.TabBackground", "设置页签底色").ToString().Substring(2)
                                };
                                // Binds the picker's SelectedColor to the tab background's Color,
                                // so the picker opens on the current colour and works against the
                                // brush on the tab.
                                Binding colorBinding = new Binding()
                                {
                                    Source = item.Background,
                                    Path = new PropertyPath("Color")
                                };
                                colorPickerWindow.colorPicker.SetBinding(ColorPicker.SelectedColorProperty, colorBinding);

                                //如果前景色没有被手动更新过 那么根据背景色改变前景色
                                if (!dict_tabItemColorStatus[content].IsSetForeground)
                                {
                                    if (item.Foreground.IsFrozen)
                                    {
                                        // The frozen foreground is replaced by a clone before
                                        // binding. SetBinding then replaces that local value with
                                        // the binding.
                                        item.Foreground = item.Foreground.Clone();
                                    }
                                    Binding colorForegroundBinding = new Binding()
                                    {
                                        Source = item.Background,
                                        Path = new PropertyPath("Color"),
                                        Converter = new BackgroundToForegroundConverter(),
                                        Mode = BindingMode.OneWay
                                    };
                                    item.SetBinding(TabItem.ForegroundProperty, colorForegroundBinding);
                                }

                                // ShowDialog blocks until the picker closes. Only a DialogResult
                                // of true commits the colour. Null or false restores the
                                // snapshots.
                                colorPickerWindow.ShowDialog();
                                if (colorPickerWindow.DialogResult != null && colorPickerWindow.DialogResult == true)
                                {
                                    // Commits a new SolidColorBrush of the picked colour and
                                    // freezes it, which replaces the bound brush.
                                    item.Background = new SolidColorBrush(colorPickerWindow.colorPicker.SelectedColor.Value);
                                    if (item.Background.CanFreeze) item.Background.Freeze();
                                    //原始前景色为空 现在被改变的话 替换前景色
                                    if (!dict_tabItemColorStatus[content].IsSetForeground)
                                    {
                                        // Assigning a clone sets a local value. That removes the
                                        // converter binding and keeps a fixed brush with the
                                        // colour derived at that moment. The colour is then
                                        // recorded for both selected and unselected states.
                                        item.Foreground = item.Foreground.Clone();
                                        if (item.Foreground.CanFreeze) item.Foreground.Freeze();
                                        dict_tabItemColorStatus[content].SelectedForeground = (item.Foreground as SolidColorBrush).Color;
                                        dict_tabItemColorStatus[content].UnselectedForeground = (item.Foreground as SolidColorBrush).Color;
                                    }
                                    // The background is recorded as user-set, and the same colour
                                    // is saved for both selection states. For example, picking red
                                    // keeps the tab red after repaints whether or not it is
                                    // selected.
                                    dict_tabItemColorStatus[content].IsSetBackground = true;
                                    dict_tabItemColorStatus[content].SelectedBackground = (item.Background as SolidColorBrush).Color;
                                    dict_tabItemColorStatus[content].UnSelectedBackground = (item.Background as SolidColorBrush).Color;

                                }
                                else
                                {
                                    // Cancel puts back the frozen snapshots taken before the
                                    // dialog opened, so any colour shown during the dialog is
                                    // discarded.
                                    item.Background = oldBackground;
                                    item.Foreground = oldForeground;
                                }
                                // Removes any binding still left on either property, so a later
                                // repaint or picker session is not overridden by a leftover
                                // binding.
                                BindingOperations.ClearBinding(item, TabItem.BackgroundProperty);
                                BindingOperations.ClearBinding(item, TabItem.ForegroundProperty);
                            }
                        }
                        break;
                    case "foreground":
                        {
                            // Same guard as the background action. Without a colour record nothing
                            // happens.
                            if (content != null && dict_tabItemColorStatus.ContainsKey(content))
                            {
                                // Snapshot of the current text colour, frozen so it stays
                                // unchanged while the dialog is open, and used to restore on
                                // cancel.
                                Brush oldForeground = item.Foreground.Clone();
                                if (oldForeground.CanFreeze) oldForeground.Freeze();
                                //如果冻结 则克隆
                                if (item.Foreground.IsFrozen)
                                {
                                    // The picker is bound to this brush's Color, so a frozen brush
                                    // is swapped for a modifiable clone first.
                                    Brush clone = item.Foreground.Clone();
                                    item.Foreground = clone;
                                }

                                ColorPickerWindow colorPickerWindow = new ColorPickerWindow()
                                {
                                    Owner = Window.GetWindow(this),
                                    Title = Func.GetResource("WidgetsContainer.Tab.TabForeground", "设置文字颜色").ToString().Substring(2)
                                };
                                Binding colorBinding = new Binding()
                                {
                                    Source = item.Foreground,
                                    Path = new PropertyPath("Color")
                                };
                                colorPickerWindow.colorPicker.SetBinding(ColorPicker.SelectedColorProperty, colorBinding);

                                //选择器返回结果
                                colorPickerWindow.ShowDialog();
                                // Only an explicit true result commits. Anything else restores the
                                // snapshot taken before the dialog opened.
                                if (colorPickerWindow.DialogResult != null && colorPickerWindow.DialogResult == true)
                                {
                                    item.Foreground = new SolidColorBrush(colorPickerWindow.colorPicker.SelectedColor.Value);
                                    if (item.Foreground.CanFreeze) item.Foreground.Freeze();
                                    // Marking the text colour as user-set stops later background
                                    // picks from deriving it through the converter. The colour is
                                    // saved for both selection states.
                                    dict_tabItemColorStatus[content].IsSetForeground = true;
                                    dict_tabItemColorStatus[content].SelectedForeground = (item.Foreground as SolidColorBrush).Color;
                                    dict_tabItemColorStatus[content].UnselectedForeground = (item.Foreground as SolidColorBrush).Color;
                                }
                                else
                                {
                                    item.Foreground = oldForeground;
                                }
                                // Clears leftover bindings on both brush properties, as the
                                // background action does, once the dialog has closed.
                                BindingOperations.ClearBinding(item, TabItem.BackgroundProperty);
                                BindingOperations.ClearBinding(item, TabItem.ForegroundProperty);
                            }
                        }
                        break;
                    case "resetcolor":
                        {
                            if (content != null && dict_tabItemColorStatus.ContainsKey(content))
                            {
                                // Keeps a single subscription of the repaint handler, in the same
                                // way as the background action.
                                if (PART_TabControl != null)
                                {
                                    PART_TabControl.SelectionChanged -= PART_TabControl_SelectionChanged_UpdateColor;
                                    PART_TabControl.SelectionChanged += PART_TabControl_SelectionChanged_UpdateColor;
                                }
                                // The default background depends on selection so the tab matches
                                // its state at once. The selected tab gets default_tabItem_bg and
                                // the others get default_tabItem_unselected_bg.
                                if (item.IsSelected)
                                {
                                    item.Background = new SolidColorBrush(default_tabItem_bg);
                                }
                                else
                                {
                                    item.Background = new SolidColorBrush(default_tabItem_unselected_bg);
                                }
                                item.Foreground = new SolidColorBrush(default_tabItem_fg);
                                // Both flags go back to false, so the next background pick derives
                                // the text colour again. All four stored colours go back to the
                                // defaults, so repaints keep showing the default look.
                                dict_tabItemColorStatus[content].IsSetBackground = false;
                                dict_tabItemColorStatus[content].IsSetForeground = false;
                                dict_tabItemColorStatus[content].SelectedBackground = default_tabItem_bg;
                                dict_tabItemColorStatus[content].UnSelectedBackground = default_tabItem_unselected_bg;
                                dict_tabItemColorStatus[content].SelectedForeground = default_tabItem_fg;
                                dict_tabItemColorStatus[content].UnselectedForeground = default_tabItem_fg;
                            }
                        }
                        break;
                    case "rename": //修改页签名称
                        {
                            RenameWindow renameWindow = new RenameWindow();
                            renameWindow.Owner = Window.GetWindow(this);
                            // The dialog opens with the current header text. When the header is
                            // null or empty, it opens with the content's tag instead.
                            if (item.Header != null && !string.IsNullOrEmpty(item.Header.ToString()))
                            {
                                renameWindow.textBox.Text = item.Header.ToString();
                            }
                            else
                            {
                                renameWindow.textBox.Text = mdiChildContent.Tag.ToString();
                            }
                            renameWindow.ShowDialog();
                            // A cancelled dialog changes nothing. A non-empty name becomes the
                            // header and is saved under the real content. An empty name clears the
                            // header and forgets the saved name, which is the same as the restore
                            // action.
                            if (renameWindow.DialogResult == true)
                            {
                                string newTitle = renameWindow.textBox.Text;
                                if (!string.IsNullOrEmpty(newTitle))
                                {
                                    item.Header = newTitle;
                                    dict_customHeader[content] = newTitle;
                                }
                                else
                                {
                                    item.Header = null;
                                    dict_customHeader.Remove(content);
                                }
                            }
                        }
                        break;
                    case "restore": //还原页签名称
                        {
                            // Clears the header and removes the saved custom name for this
                            // content. Removing a key that is not present does nothing.
                            item.Header = null;
                            dict_customHeader.Remove(content);
                            break;
                        }
                    case "remove": //移除页签
                        {
                            // RemoveTab receives the element actually hosted in the tab, wrapper
                            // included, not the unwrapped real content.
                            RemoveTab(mdiChildContent);
                            break;
                        }
                    case "split": //独立页签
                        {
                            // obj_tabitem, dragData and drag_content are fields, not locals, so
                            // the values set here remain after this click returns.
                            obj_tabitem = item;
                            if (obj_tabitem == null) return;

                            dragData = new DataObject();

                            //拖出窗体Tab控件
                            if (obj_tabitem != null && obj_tabitem.Content != null)
                            {
                                drag_content = obj_tabitem.Content as UserControl;
                                // Only UserControl content can be split off. Other content returns
                                // here after obj_tabitem and dragData have already been set.
                                if (drag_content == null) return;
                                // Packs the tab, its title from the content tag, the content, the
                                // first menu context in this control's Tag, the region type, the
                                // region group and the start-up parameter into the DataObject
                                // under named keys.
                                dragData.SetData("TabItem", obj_tabitem);
                                dragData.SetData("TabItem_Title", drag_content.Tag.ToString());
                                dragData.SetData("TabItem_Content", obj_tabitem.Content);
                                List<MenuContext> contextList = Tag as List<MenuContext>;
                                dragData.SetData("TabItem_MenuContext", contextList[0]);
                                dragData.SetData("TabItem_RegionType", SelectedRegionType);
                                // A null region group or start-up parameter is stored as an empty
                                // string, not null.
                                dragData.SetData("TabItem_RegionTypeGroup", RegionTypeGroup == null ? "" : RegionTypeGroup);
                                dragData.SetData("TabItem_StartUpParam", StartUpParam == null ? "" : StartUpParam);
                                if (Container != null)
                                {
                                    // ActiveMdiChildTab holds the package only for the SplitTab
                                    // call and is reset to null right after, whatever the call
                                    // returns. Nothing happens without a Container.
                                    Container.ActiveMdiChildTab = dragData;
                                    //在MdiChildControl里独立子窗体
                                    MdiChild child = SplitTab(Container.ActiveMdiChildTab, false); //独立子窗体
                                    Container.ActiveMdiChildTab = null;
                                    // With isDetach set and a child returned, the child gets its
                                    // own window. The window takes this host window's size and
                                    // Topmost setting and is moved by positionShift. For example,
                                    // a host at Left 100 and Top 50 with a shift of 20 opens the
                                    // new window at 120 and 70.
                                    if (isDetach && child != null)
                                    {
                                        child.Container = Container;
                                        Window window = child.AddDetachWindow(true, false, 0, 0, -1, -1, null, false, false, true);
                                        window.Width = Window.GetWindow(this).Width;
                                        window.Height = Window.GetWindow(this).Height;
                                        child.Topmost = Topmost;
                                        window.Top = Window.GetWindow(this).Top + positionShift;
                                        window.Left = Window.GetWindow(this).Left + positionShift;
                                    }
                                }

                            }
                        }
                        break;
                    case "multiline":
                        {
                            // Records the multi-line mode, swaps the tab control to the multi-line
                            // style and updates header visibility before the deferred work runs.
                            this.isTabSingleLine = false;
                            if (PART_TabControl != null)
                            {
                                PART_TabControl.Style = FindResource("MdiTabControlStyle_MultiLine") as Style;
                            }

                            SetItemHeaderVisibility();

                            // Deferred at ContextIdle priority until the new style has been
                            // applied. Any tab container without a menu then gets one, and colours
                            // are repainted from the stored records.
                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    foreach (FrameworkElement contentItem in ItemsSource)
                                    {
                                        TabItem contentItemInstance = PART_TabControl.ItemContainerGenerator.ContainerFromItem(contentItem) as TabItem;
                                        if (contentItemInstance != null)
                                        {
                                            CreateTabItemContextMenu(contentItemInstance);
                                        }
                                    }

                                    // The repaint handler is called directly with PART_TabControl
                                    // as the sender. Passing null for the event arguments works
                                    // because the handler never reads them. The handler is then
                                    // subscribed once.
                                    PART_TabControl_SelectionChanged_UpdateColor(PART_TabControl, null);
                                    PART_TabControl.SelectionChanged -= PART_TabControl_SelectionChanged_UpdateColor;
                                    PART_TabControl.SelectionChanged += PART_TabControl_SelectionChanged_UpdateColor;
                                }
                                catch (Exception ex)
                                {
                                }
                            }));
                        }
                        break;
                    case "singleline":
                        {
                            // Mirror of the multi-line action. It records single-line mode,
                            // applies MdiTabControlStyle and runs the same deferred menu and
                            // colour refresh.
                            this.isTabSingleLine = true;
                            if (PART_TabControl != null)
                            {
                                PART_TabControl.Style = FindResource("MdiTabControlStyle") as Style;
                            }

                            SetItemHeaderVisibility();
                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    foreach (FrameworkElement contentItem in ItemsSource)
                                    {
                                        TabItem contentItemInstance = PART_TabControl.ItemContainerGenerator.ContainerFromItem(contentItem) as TabItem;
                                        if (contentItemInstance != null)
                                        {
                                            CreateTabItemContextMenu(contentItemInstance);
                                        }
                                    }

                                    PART_TabControl_SelectionChanged_UpdateColor(PART_TabControl, null);
                                    PART_TabControl.SelectionChanged -= PART_TabControl_SelectionChanged_UpdateColor;
                                    PART_TabControl.SelectionChanged += PART_TabControl_SelectionChanged_UpdateColor;
                                }
                                catch (Exception ex)
                                {
                                }
                            }));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Repaints every tab from its stored colours. The items of the tab control are content
        /// elements, so each one is mapped to its TabItem container and unwrapped from ITempWidget
        /// to find its record. Tabs with no container yet, disabled tabs and content without a
        /// record keep their current brushes.
        /// </summary>
        private void PART_TabControl_SelectionChanged_UpdateColor(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = sender as TabControl;
            if (tabControl != null)
            {
                foreach (FrameworkElement item in tabControl.Items)
                {
                    //item就是tabItem.Content
                    FrameworkElement innerItem = item;
                    TabItem contentItem = PART_TabControl.ItemContainerGenerator.ContainerFromItem(item) as TabItem;

                    ITempWidget tempWidget = item as ITempWidget;
                    if (tempWidget != null)
                    {
                        innerItem = tempWidget.RealContent;
                    }
                    //页签控件的内容，没内容页签,不再Container管理中的容器
                    if (innerItem != null && contentItem != null && contentItem.IsEnabled && dict_tabItemColorStatus.ContainsKey(innerItem))
                    {
                        // The selected tab takes the selected pair and every other tab takes the
                        // unselected pair. After a reset, the selected tab shows
                        // default_tabItem_bg and the others show default_tabItem_unselected_bg.
                        if (contentItem.IsSelected)
                        {
                            // New, unfrozen brushes are made on every repaint, so no brush is
                            // shared between tabs or between repaints.
                            contentItem.Background = new SolidColorBrush(dict_tabItemColorStatus[innerItem].SelectedBackground);
                            contentItem.Foreground = new SolidColorBrush(dict_tabItemColorStatus[innerItem].SelectedForeground);
                        }
                        else
                        {

                            contentItem.Background = new SolidColorBrush(dict_tabItemColorStatus[innerItem].UnSelectedBackground);
                            contentItem.Foreground = new SolidColorBrush(dict_tabItemColorStatus[innerItem].UnselectedForeground);
                        }
                    }
                }
            }
        }

        private void Item_Loaded(object sender, RoutedEventArgs e)
        {
            // The sender is treated as an item of the tab control, and its TabItem container is
            // looked up. Nothing happens while no container has been generated for it.
            TabItem item = PART_TabControl.ItemContainerGenerator.ContainerFromItem(sender) as TabItem;

            if (item != null)
            {
                // Each handler is removed before it is added, so repeated Loaded events keep one
                // subscription per handler. Item_Loaded is also removed from the container's own
                // Loaded event.
                item.Loaded -= Item_Loaded;
                item.PreviewMouseLeftButtonDown -= TabItem_PreviewMouseLeftButtonDown;
                item.PreviewMouseLeftButtonDown += TabItem_PreviewMouseLeftButtonDown;
                item.MouseMove -= TabItem_MouseMove;
                item.MouseMove += TabItem_MouseMove;
                item.MouseLeave -= TabItem_MouseLeave;// MDI Tab双击时会拖动
                item.MouseLeave += TabItem_MouseLeave; // MDI Tab双击时会拖动
                // AllowDrop must be true for the tab to raise Drop, so that TabItem_Drop receives
                // anything dropped onto it.
                item.AllowDrop = true;
                item.Drop -= TabItem_Drop;
                item.Drop += TabItem_Drop;
                item.PreviewMouseMove -= TabItem_PreviewMouseMove;
                item.PreviewMouseMove += TabItem_PreviewMouseMove;
                // Makes sure the tab has its right-click menu. A tab that already has a menu is
                // left as it is.
                CreateTabItemContextMenu(item);
            }
        }
    }
}
