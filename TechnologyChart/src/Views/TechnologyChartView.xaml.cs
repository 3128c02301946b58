/*
 * Code-behind for a chart widget that passes toolbar clicks, dialog results and event-platform
 * messages on to viewModel.ChartViewModel. Symbols arrive through ApplySymbol, SetNewTabParameter,
 * saved layouts, the view's own channel and a private add-symbol channel created on first load.
 * Each symbol is applied to this chart, added to it as another series, or opened in a new MDI tab.
 * Add-symbol dialogs are non-modal and tracked in a set so Dispose can close them. The Maximized
 * toolbar option detaches the view from its tab into a borderless top-most window and reattaches
 * it when that window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using TechnologyChart.Controls;
using TechnologyChart.Converter;
using TechnologyChart.DataStruct;
using TechnologyChart.ViewModels;

namespace TechnologyChart.Views
{
    /// <summary>
    ///TechnologyChartView.xaml 的交互逻辑
    /// </summary>
    public partial class TechnologyChartView
    {
        /// <summary>
        /// 初始化光标
        /// </summary>
        private static bool isCursorInitialized = false;

        /// <summary>
        /// 是否为磁吸模式
        /// </summary>
        public static bool IsMagnetMode { get; internal set; }

        #region Private

        /// <summary>
        /// 所有已经打开的窗体
        /// </summary>
        private readonly HashSet<Window> windows = new HashSet<Window>();

        /// <summary>
        /// 添加商品频道
        /// </summary>
        private Guid addSymbolChannel = Guid.NewGuid();

        /// <summary>
        /// 添加商品事件平台回调
        /// </summary>
        private IEventPlatform addSymbolChannelEventPlatform;

        /// <summary>
        /// 视图模型
        /// </summary>
        private TechnologyChartViewModel viewModel;

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public TechnologyChartView()
        {
            this.InitializeComponent();
            // The view model is taken from the DataContext set during InitializeComponent, so
            // every later handler relies on it being a TechnologyChartViewModel.
            viewModel = DataContext as TechnologyChartViewModel;
        }

        /// <summary>
        /// 收到图表更新消息
        /// </summary>
        /// <param name="symbolInfo"></param>
        protected override void ApplySymbol(SymbolInfoBase symbolInfo)
        {
            // Re-applying the symbol already shown as the main symbol does nothing, which avoids a
            // redundant reload.
            if (viewModel.ChartViewModel.MainSymbolInfo == symbolInfo)
            {
                return;
            }

            base.ApplySymbol(symbolInfo);
            // ApplyMainSymbol runs synchronously on the UI thread because the message may arrive
            // on another thread.
            Dispatcher.Invoke(() => { viewModel.ApplyMainSymbol(symbolInfo); });
        }

        /// <summary>
        /// 释放
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // The set is copied first because each Close raises W_Closed, which removes that
            // window from the set, and a HashSet cannot change while it is being enumerated.
            foreach (var window in new List<Window>(this.windows))
            {
                window.Close();
            }

            this.windows.Clear();
            if (addSymbolChannelEventPlatform != null)
            {
                // Drops the add-symbol subscription made in Widget_Loaded; nothing is subscribed
                // if the view never loaded.
                addSymbolChannelEventPlatform.Unsubscribe(this.OnAddSymbolEventPlatformMessage);
            }
        }

        /// <summary>
        /// 获取设置
        /// </summary>
        /// <returns></returns>
        public override string GetSettingString()
        {
            // With no layout to save, the setting string is empty.
            var save = viewModel.ChartViewModel.GetLayoutSave();
            if (save == null)
            {
                return string.Empty;
            }

            // Tag is a dependency property and can only be read on the UI thread, so the read is
            // marshalled there before serializing.
            Dispatcher.Invoke(() =>
            {
                if (Tag != null)
                {
                    save.Tag = Tag.ToString();
                }
            });

            return save.Serializable();
        }

        /// <summary>
        /// 设置新参数
        /// </summary>
        /// <param name="mdiWindow"></param>
        /// <param name="parameter"></param>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is SymbolInfoBase symbolInfo)
            {
                ApplySymbol(symbolInfo);
            }
        }

        /// <summary>
        /// 配置图表
        /// </summary>
        /// <param name="setting">配置内容</param>
        public override void SetSettingString(string setting)
        {
            var layoutSave = new LayoutSave();
            // Parses the saved layout; a null result means nothing could be restored.
            layoutSave = layoutSave.Deserializable<LayoutSave>(setting);
            if (layoutSave == null)
            {
                return;
            }

            // The watermark title is reapplied from the saved Tag only when SetLayoutSave reports
            // success.
            if (viewModel.ChartViewModel.SetLayoutSave(layoutSave))
            {
                //重新加载水印
                ApplyTitle(layoutSave.Tag);
            }

            // A saved symbol that the symbol service no longer knows leaves the restored layout in
            // place without a symbol.
            var symbolInfo = this.SymbolInfoService.GetSymbolInfo(layoutSave.Symbol);
            if (symbolInfo == null)
            {
                return;
            }

            // Calls the base implementation directly, so the duplicate check and ApplyMainSymbol
            // in this class's ApplySymbol are bypassed.
            base.ApplySymbol(symbolInfo);
        }

        /// <summary>
        /// 收到图表消息
        /// </summary>
        /// <param name="obj"></param>
        protected override void OnEventPlatformMessage(object obj)
        {
            // Only AddNewTab messages on this view's channel are handled; all other messages are
            // ignored.
            if (obj is EventPlatformArgs args && args.Guid == this.channel)
            {
                if (args.EventPlatformChannel == EventPlatformChannelEnum.AddNewTab)
                {
                    //收到合约修改消息
                    if (args is AddNewTabEventPlatformArgs tabArgs && tabArgs.IsAddNewTab && !string.IsNullOrEmpty(viewModel.ChartViewModel.Symbol))
                    {
                        if (args.Args is SymbolInfoBase symbolInfo)
                        {
                            mdiWindow.AddTab(symbolInfo, symbolInfo.Name, true);
                        }
                        else if (args.Args is List<SymbolInfoBase> symbolInfos)
                        {
                            for (int i = 0; i < symbolInfos.Count; i++)
                            {
                                // Every symbol gets its own tab, and the last argument is true
                                // only for the first one.
                                mdiWindow.AddTab(symbolInfos[i], symbolInfos[i].Name, i == 0);
                            }
                        }
                    }
                    else
                    {
                        //不新建页时，让当前图表使用对应的合约
                        if (args.Args is SymbolInfoBase symbolInfo)
                        {
                            ApplySymbol(symbolInfo);
                        }
                        else if (args.Args is List<SymbolInfoBase> symbolInfos)
                        {
                            // Example: with three symbols, the first replaces this chart's symbol
                            // and the other two each open a new tab.
                            for (int i = 0; i < symbolInfos.Count; i++)
                            {
                                if (i == 0) //第一个作为当前图表的
                                {
                                    ApplySymbol(symbolInfos[i]);
                                }
                                else
                                {
                                    mdiWindow.AddTab(symbolInfos[i], symbolInfos[i].Name, i == 0); //新建页
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除工具按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteToolButton_Click(object sender, RoutedEventArgs e)
        {
            // The popup is closed before acting so it does not stay open over the chart.
            PART_Popup.IsOpen = false;
            if (sender is FrameworkElement element)
            {
                if (element.Tag is DeleteToolTypeEnum typeEnum)
                {
                    switch (typeEnum)
                    {
                        case DeleteToolTypeEnum.All:
                        // Any tag value not named below falls through with All and removes both
                        // indicators and annotations.
                        default:
                            viewModel.ChartViewModel.DeleteAllindicators();
                            viewModel.ChartViewModel.DeleteAllAnnoations();
                            break;

                        case DeleteToolTypeEnum.Annotation:
                            viewModel.ChartViewModel.DeleteAllAnnoations();
                            break;

                        case DeleteToolTypeEnum.Indicators:
                            viewModel.ChartViewModel.DeleteAllindicators();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 鼠标离开弹出框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PART_Popup_MouseLeave(object sender, MouseEventArgs e)
        {
            this.PART_Popup.IsOpen = false;
        }

        /// <summary>
        /// 删除工具按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PART_DeleteToolButton_Click(object sender, RoutedEventArgs e)
        {
            // Marking the click handled stops it from bubbling to parent elements after the popup
            // has been toggled.
            this.PART_Popup.IsOpen = !this.PART_Popup.IsOpen;
            e.Handled = true;
        }


        /// <summary>
        /// 挂件已载入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Widget_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is static, so cursor initialization for the menu items runs only once per
            // process, in whichever view loads first.
            if (!isCursorInitialized)
            {
                //有鼠标光标的
                foreach (FrameworkElement item in this.PART_CursorMenuButton.Items)
                {
                    // Only menu items tagged with a CursorTypeEnum are passed to the converter.
                    if (item.Tag is CursorTypeEnum value)
                    {
                        CursorTypeEnumToCursorConverter.Initialize(item);
                    }
                }

                isCursorInitialized = true;
            }

            //挂载添加图表通道
            if (addSymbolChannelEventPlatform == null)
            {
                addSymbolChannelEventPlatform = this.EventPlatformFactory.FetchEventPlatform(this.addSymbolChannel.ToString());
                addSymbolChannelEventPlatform.Subscribe(OnAddSymbolEventPlatformMessage);
            }

            //加载数据
            viewModel.ChartViewModel.Load();
        }

        /// <summary>
        /// 添加商品事件收到消息
        /// </summary>
        /// <param name="obj"></param>
        private void OnAddSymbolEventPlatformMessage(object obj)
        {
            // Only Chart messages tagged with this view's addSymbolChannel Guid are handled.
            if (obj is EventPlatformArgs args && args.Guid == this.addSymbolChannel)
            {
                //新增图表
                if (args.EventPlatformChannel == EventPlatformChannelEnum.Chart)
                {
                    if (args.Args is SymbolInfoBase symbolInfo)
                    {
                        viewModel.ChartViewModel.AddChart(symbolInfo, true);
                    }
                    else if (args.Args is List<SymbolInfoBase> symbolInfos)
                    {
                        // Only the first symbol of a list is added; an empty list adds nothing.
                        if (symbolInfos.Count > 0)
                        {
                            this.viewModel.ChartViewModel.AddChart(symbolInfos[0], true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 缩放按钮被点击，进行缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZoomButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                // The Tag must hold a boxed double; a string tag such as "2" does not match, and
                // no zoom takes place.
                if (element.Tag is double times)
                {
                    viewModel.ChartViewModel.ChartZoom(times);
                }
            }
        }

        private void TestToolButton_Click(object sender, RoutedEventArgs e)
        {
            // Sets the measuring annotation as the tool to draw.
            this.viewModel.ChartViewModel.AnnotationType = AnnotationTypeEnum.MeasureXy;
        }


        /// <summary>
        /// 磁吸模式选择改变按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="selectionItem"></param>
        private void MagnetModeContentChangeButton_OnSelectionChanged(ContentChangeButton sender, object selectionItem)
        {
            if (selectionItem is FrameworkElement element)
            {
                if (element.Tag is bool isMagnet)
                {
                    // The property is static, so the selected magnet mode applies to every chart
                    // view at once.
                    IsMagnetMode = isMagnet;
                }
            }
        }

        /// <summary>
        /// 工具栏可视化改变按钮
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void ToolBarVisibilityContentChangeButton_OnSelectionChanged(ContentChangeButton arg1, object arg2)
        {
            if (arg2 is FrameworkElement element)
            {
                if (element.Tag is Visibility visibility)
                {
                    switch (visibility)
                    {
                        case Visibility.Visible:
                        default:
                            // A NaN width restores WPF auto-sizing; Visible and any tag not
                            // handled below, such as Collapsed, show the tool bar.
                            this.PART_ToolButtonBody.Width = double.NaN;
                            break;

                        case Visibility.Hidden:
                            // A zero width hides the tool bar without removing it from the layout.
                            this.PART_ToolButtonBody.Width = 0;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 标注可视化改变按钮
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void AnnotationVisibilityContentChangeButton_OnSelectionChanged(ContentChangeButton arg1, object arg2)
        {
            if (arg2 is FrameworkElement element)
            {
                if (element.Tag is Visibility visibility)
                {
                    // The argument is false for a Visible tag and true for Hidden or Collapsed.
                    this.viewModel.ChartViewModel.SetAnnotationVisible(visibility != Visibility.Visible);
                }
            }
        }

        /// <summary>
        /// 窗体模式切换按钮
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void WindowStateContentChangeButton_OnSelectionChanged(ContentChangeButton arg1, object arg2)
        {
            if (arg2 is FrameworkElement element)
            {
                if (element.Tag is WindowState windowState)
                {
                    var currentWindow = System.Windows.Window.GetWindow(this);
                    switch (windowState)
                    {
                        case WindowState.Normal:
                        {
                            // In the maximized window this closes that window, and its Closing
                            // handler then returns the view to its tab.
                            currentWindow.Close();
                        }
                            break;

                        case WindowState.Maximized:
                        {
                            // The MDI child fills its TabControl through ItemsSource, so the view's
                            // Parent is null there: the TabControl is found up the visual tree.
                            DependencyObject host = this;
                            while (host != null && !(host is TabControl))
                            {
                                host = System.Windows.Media.VisualTreeHelper.GetParent(host);
                            }

                            var tabControl = host as TabControl;
                            var tabItem = tabControl.ItemContainerGenerator.ContainerFromItem(this) as TabItem;
                            var index = tabControl.ItemContainerGenerator.IndexFromContainer(tabItem);
                            var tabData = tabControl.Items[index];
                            // A WPF element can have only one parent, so the view must leave the
                            // tab before it can become the new window's content.
                            tabItem.Content = null;
                            var maximizedWindow = new Window();
                            maximizedWindow.WindowState = WindowState.Maximized;
                            maximizedWindow.WindowStyle = WindowStyle.None;
                            maximizedWindow.Topmost = true;
                            maximizedWindow.Content = this;
                            // The MDI window is hidden rather than closed so it can be shown again
                            // when the maximized window closes.
                            currentWindow.Hide();
                            maximizedWindow.Show();
                            maximizedWindow.Closing += (sender, e) =>
                            {
                                // Order matters: the view is detached from the closing window
                                // before it is put back into its tab, since it cannot have two
                                // parents.
                                maximizedWindow.Content = null;
                                tabItem.Content = this;
                                currentWindow.Show();
                            };
                        }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 打开指标选择视图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IndicatorsSelectViewButton_Click(object sender, RoutedEventArgs e)
        {
            // With no main chart surface there is nothing to add an indicator to, so no dialog
            // opens.
            if (this.viewModel.ChartViewModel.MainSciChartSurfaceViewModel == null)
            {
                return;
            }

            var labelStyleButton = sender as LabelStyleButton;
            var control = new IndicatorsSelectView();
            control.OnIndicatorsSelected += IndicatorsControl_OnIndicatorsSelected1;
            // The button's content becomes the dialog title; ShowDialog blocks until the user
            // picks an indicator or closes the dialog.
            var window = StaticFunction.GetDialogWindow(labelStyleButton.Content.ToString(), control);
            window.ShowDialog();
        }

        /// <summary>
        /// 指标选择事件回调
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void IndicatorsControl_OnIndicatorsSelected1(IndicatorsSelectView arg1, IndicatorTypeEnum arg2)
        {
            // Closes the dialog that hosts the selector before adding the chosen indicator.
            var window = System.Windows.Window.GetWindow(arg1);
            if (window != null)
            {
                window.Close();
            }

            this.viewModel.ChartViewModel.AddTechnical(arg2);
        }

        /// <summary>
        /// 增加商品按钮被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddSymbolButton_Click(object sender, RoutedEventArgs e)
        {
            string title = String.Empty;
            if (sender is ContentControl button && button.Content != null)
            {
                title = button.Content.ToString();
            }

            // The dialog is non-modal and is kept in windows so Dispose can close it if the view
            // goes away first.
            var control = new AddSymbolControl(this.EventPlatformFactory);
            var window = StaticFunction.GetDialogWindow(title, control);
            windows.Add(window);
            window.Closed += W_Closed;
            window.Show();
        }

        /// <summary>
        /// Applies the symbols chosen in an add-symbol dialog when it closes, including a close
        /// forced by Dispose.
        /// </summary>
        private void W_Closed(object sender, EventArgs e)
        {
            if (sender is Window window)
            {
                // The handler is removed and the window dropped from the set so the closed dialog
                // is no longer tracked.
                window.Closed -= W_Closed;
                if (windows.Contains(window))
                {
                    windows.Remove(window);
                }

                // The dialog built by GetDialogWindow wraps the control in a DialogWindowBase, and
                // the control is reached through DialogContent.
                if (window.Content is DialogWindowBase control)
                {
                    if (control.DialogContent is AddSymbolControl addSymbolControl)
                    {
                        if (addSymbolControl.SelectionSymbolInfos != null)
                        {
                            for (int i = 0; i < addSymbolControl.SelectionSymbolInfos.Count; i++)
                            {
                                // The second argument is the inverse of AddToMainChart, so each
                                // selected symbol is added with the opposite flag to the user's
                                // choice.
                                this.viewModel.ChartViewModel.AddChart(addSymbolControl.SelectionSymbolInfos[i],
                                    !addSymbolControl.AddToMainChart);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 刷新数据按钮被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshDataButton_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the chart data for the current symbols.
            this.viewModel.ChartViewModel.ReloadData();
        }

        /// <summary>
        /// 撤销按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UndoButton_Click(object sender, RoutedEventArgs e)
        {
            // Undo and Redo both use the undo manager shared by the chart view model.
            this.viewModel.ChartViewModel.DoUndoManager.Undo();
        }

        /// <summary>
        /// 重做按钮被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RedoButton_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.ChartViewModel.DoUndoManager.Redo();
        }

        /// <summary>
        /// 挂件已经卸载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Widget_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with Load in Widget_Loaded; the event-platform subscription is kept until
            // Dispose.
            this.viewModel.ChartViewModel.Unload();
        }
    }
}
