/*
 * Code-behind for a DataGrid user control. It passes settings and initialization to the view model
 * read from DataContext, and keeps column visibility and column order in step with the user
 * setting file. Visibility is stored as a semicolon-separated list of booleans and applied to
 * columns by position. Order is saved as a semicolon-separated list of DisplayIndex values
 * whenever the user drags a column, and it is replayed on every ColumnDisplayIndexChanged event.
 * Both refresh handlers are subscribed in the constructor and unsubscribed in Dispose, and the
 * mouse wheel is sent to the ScrollViewer found once the control has loaded.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using VolatilityTrend2.Converters;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Views
{
    /// <summary>
    /// VTProductInfoView.xaml 的互動邏輯
    /// </summary>
    public partial class VTProductInfoView : UserControl
    {
        /// <summary>
        /// Read once from the DataContext that InitializeComponent sets. Column visibility state,
        /// settings and initialization all go through this object.
        /// </summary>
        private readonly VTProductInfoViewModel m_objViewModel;

        /// <summary>
        /// Stays null until UserControl_Loaded finds it, and the wheel handler does nothing while
        /// it is null.
        /// </summary>
        private ScrollViewer m_objScrollViewer;
        /// <summary>
        /// Set in Initial and used only in the log prefix.
        /// </summary>
        private int m_iUniKey = 0;
        private readonly IEventPlatform m_objColumnVisibilityChangedEventPlatform;  //欄位顯示隱藏事件平台
        private readonly IEventPlatform m_objColumnDisplayIndexChangedEventPlatform;  //欄位排序事件平台

        /// <summary>
        /// Post-incremented once per checkable menu item, so the first checkable item binds to
        /// index 3, the next to 4, and so on. It is never reset, so the binding pass runs only
        /// once, from the constructor.
        /// </summary>
        private int m_iMenuItemCount = 3;   //指示器打勾項目在顯示表格欄位功能選項中，預設為由第4項(index=3)開始，因為分別有CIV25、PIV25、IV%、HV選項。

        /// <summary>
        /// Set in Initial and used only as the first part of the log prefix.
        /// </summary>
        private string m_strVarietyNameCode = "";

        public VTProductInfoView()
        {
            // Must run first, because it creates dataGrid and visibilityMenuItem and sets the
            // DataContext read on the next line.
            InitializeComponent();

            m_objViewModel = this.DataContext as VTProductInfoViewModel;

            // The view subscribes to each platform it publishes on. A publish from
            // DataGrid_ColumnReordered therefore comes back to OnRefreshColumnDisplayIndex in this
            // same view.
            m_objColumnVisibilityChangedEventPlatform = VolatilityTrend2Module.m_objEventPlatformFactory.FetchEventPlatform("VolatilityTrend2.VTProductInfo.ColumnVisibilityChanged");
            m_objColumnVisibilityChangedEventPlatform.Subscribe(OnRefreshColumnVisibility);

            m_objColumnDisplayIndexChangedEventPlatform = VolatilityTrend2Module.m_objEventPlatformFactory.FetchEventPlatform("VolatilityTrend2.ProductInfo.ColumnDisplayIndexChanged");
            m_objColumnDisplayIndexChangedEventPlatform.Subscribe(OnRefreshColumnDisplayIndex);

            // Attached in code rather than XAML so that OnRefreshColumnDisplayIndex can detach it
            // and reattach it while it applies the saved order.
            dataGrid.ColumnReordered += DataGrid_ColumnReordered;

            // Binds each checkable menu item's IsChecked to an entry of the view model's
            // ColumnVisibility. The refresh below then fills those entries from the file.
            SetVisibilityMenuItemIndex(visibilityMenuItem, new ColumnVisibilityConverter());

            // Applies the saved visibility and order at construction; both handlers ignore their
            // argument, so null is enough.
            OnRefreshColumnVisibility(null);
            OnRefreshColumnDisplayIndex(null);  //init
        }
        /// <summary>
        /// 設定grid column setting
        /// </summary>
        /// <param name="objSetting"></param>
        /// <param name="objInfo"></param>
        /// <param name="iUniKey"></param>
        public void SetSetting(Newtonsoft.Json.Linq.JObject objSetting, ClassTypeInfo objInfo, int iUniKey)
        {
            m_objViewModel.SetSetting(objSetting, objInfo, iUniKey);
        }

        /// <summary>
        /// 取排序後的欄位順序值
        /// </summary>
        /// <returns></returns>
        public Newtonsoft.Json.Linq.JObject GetSetting()
        {
            // Returns an empty JObject when the view model is null or gives back null, so callers
            // always get an object.
            return m_objViewModel?.GetSetting() ?? new Newtonsoft.Json.Linq.JObject();
        }

        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            // Requires objInfo to be a ClassificationsGroupInfo; for any other type the as-cast
            // yields null and reading Code throws.
            m_strVarietyNameCode = (objInfo as ClassificationsGroupInfo).Code;
            m_iUniKey = iUniKey;
            m_objViewModel.Initial(objInfo, iUniKey, false);
        }

        public void Dispose()
        {
            // After the view model is disposed, the two subscriptions are removed so the platforms
            // stop calling into this view.
            m_objViewModel.Dispose();

            m_objColumnVisibilityChangedEventPlatform?.Unsubscribe(OnRefreshColumnVisibility);
            m_objColumnDisplayIndexChangedEventPlatform?.Unsubscribe(OnRefreshColumnDisplayIndex);
        }

        /// <summary>
        /// 從視覺元件樹中尋找有附屬給物件obj且符合元素類別的元件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            int iCount = VisualTreeHelper.GetChildrenCount(obj);    //取得元件obj的子元件數量

            for (int i = 0; i < iCount; i++)
            {
                DependencyObject objChild = VisualTreeHelper.GetChild(obj, i);  //取此元件obj之第i個附屬子元件

                // Depth-first pre-order search: a child is tested before its own descendants, and
                // before its later siblings are visited.
                if (objChild != null && objChild is T)
                    return (T)objChild;

                //在元件樹每個節點迭代方式，搜尋出附屬給此元件的指定元素
                T childItem = FindVisualChild<T>(objChild);

                if (childItem != null)
                    return childItem;
            }
            // Reached when no descendant matches, including when obj has no children.
            return null;
        }

        /// <summary>
        /// 找ScrollViewer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Done on Loaded because the ScrollViewer belongs to the DataGrid's template, which is
            // not in the visual tree before the control is loaded.
            m_objScrollViewer = FindVisualChild<ScrollViewer>(dataGrid);
        }

        //dataGrid滾輪事件
        private void dataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (m_objScrollViewer == null)
                return;

            // Delta is positive for wheel-up, so subtracting it moves toward the start. One notch
            // up (120) at offset 500 gives 380.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
                m_objScrollViewer.ScrollToVerticalOffset(m_objScrollViewer.VerticalOffset - e.Delta);	// shift+滑鼠移動:垂直移動
            else
                m_objScrollViewer.ScrollToHorizontalOffset(m_objScrollViewer.HorizontalOffset - e.Delta);	//only 滑鼠移動: 水平移動

            // Marks the event handled so the grid's own wheel scrolling does not also run.
            e.Handled = true;
        }

        /// <summary>
        /// 切換案改月份/合約切換時，自動設定下拉選單的各Item的勾選狀況
        /// </summary>
        /// <param name="obj"></param>
        private void OnRefreshColumnVisibility(object obj)
        {
            ObservableCollection<DataGridColumn> arrDataGirdColumn = dataGrid.Columns;

            //讀取設定檔指示器各欄位顯示/隱藏狀態
            string strColumnDiaplayStatus = Util.ReadString("VolatilityTrend2", "ColumnVisibility", "", GlobalDefine.USER_SETTING_PATH);
            // With no saved value, columns keep their XAML visibility and the view model is left
            // unchanged.
            if (string.IsNullOrEmpty(strColumnDiaplayStatus))
                return;

            // Entry i applies to dataGrid.Columns[i], which is collection order and not on-screen
            // DisplayIndex order.
            List<string> arrColumnVisibility = strColumnDiaplayStatus.Split(';').ToList();

            //事件，執行在UI執行緒
            this.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    for (int i = 0; i < arrColumnVisibility.Count; i++)
                    {
                        // Entries beyond the column count are ignored. When there are fewer
                        // entries than columns, the remaining columns are left as they are.
                        if (arrDataGirdColumn.Count <= i)
                            break;

                        // An entry that does not parse leaves the value false, so that column is
                        // collapsed.
                        bool.TryParse(arrColumnVisibility[i], out var bColumnVisisble);

                        //若為交易所未提供百分位或排行資料的商品，則不顯示百分位和排行欄位
                        if (!(m_objViewModel?.IsSupportPercentileCharts ?? true) && IsPercentileOrRankColumn(arrDataGirdColumn[i]))
                        {
                            // The saved value is overridden here, whatever the user chose.
                            arrDataGirdColumn[i].Visibility = Visibility.Hidden; // force to hide column
                        }
                        else
                        {
                            arrDataGirdColumn[i].Visibility = bColumnVisisble ? Visibility.Visible : Visibility.Collapsed;
                        }

                        // Stores the saved choice even for a force-hidden column, so the menu
                        // check mark shows the user's setting rather than the forced state.
                        m_objViewModel.ColumnVisibility[i] = bColumnVisisble;
                    }
                }
                catch (Exception ex)
                {
                    // Logged with the exception flag false, unlike the display-index handlers.
                    WriteLog($@"{ex}", false);
                }
            });
        }

        //判斷是否為百分位或排行欄位
        private bool IsPercentileOrRankColumn(DataGridColumn col)
        {
            // Matches only string headers, compared with the current language text for eight
            // resource keys. A column whose header is not a string never matches.
            if (col.Header is string strHeader)
            {
                if (strHeader == VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.SpdPercentile") ||
                   strHeader == VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.SpdRank") ||
                   strHeader == VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.CSkwPercentile") ||
                   strHeader == VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.CSkwRank") ||
                   strHeader == VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.PSkwPercentile") ||
                   strHeader == VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.PSkwRank") ||
                   strHeader == VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.IVPercentile") ||
                   strHeader == VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.IVRank"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 欄位順序變動，Reorder事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // Position i holds the DisplayIndex of column i in collection order. For example,
                // dragging the last of three columns to the front gives "1;2;0".
                var arrColumnDisplayIndex = new List<int>();

                foreach (var columnItem in dataGrid.Columns)
                {
                    arrColumnDisplayIndex.Add(columnItem.DisplayIndex);
                }
                Util.WriteString("VolatilityTrend2", "ColumnDisplayIndex", string.Join(";", arrColumnDisplayIndex), GlobalDefine.USER_SETTING_PATH);
                // Every subscriber re-applies the order just written, this view included.
                m_objColumnDisplayIndexChangedEventPlatform.Publish();
            }
            catch (Exception ex)
            {
                // Logged with the exception flag true.
                WriteLog($@"{ex}", true);
            }
        }

        /// <summary>
        /// 合約切換或交易日切換，更新欄位排序
        /// </summary>
        /// <param name="obj"></param>
        private void OnRefreshColumnDisplayIndex(object obj)
        {
            // Queued on the UI thread, so the refresh may be triggered from any thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var arrDataGirdColumn = dataGrid.Columns;
                    var strColumnDisplayIndex = Util.ReadString("VolatilityTrend2", "ColumnDisplayIndex", "", GlobalDefine.USER_SETTING_PATH);

                    //remove 排序觸發事件，否則會導致設定檔重新寫入為目前欄位狀況
                    dataGrid.ColumnReordered -= DataGrid_ColumnReordered;

                    if (strColumnDisplayIndex != "")
                    {
                        // Maps each on-screen position to a column index. The stored text "1;2;0"
                        // becomes {1→0, 2→1, 0→2}, so position 0 receives column 2.
                        var dicColumnDisplayIndex = new Dictionary<int, int>();
                        var arrSplit = strColumnDisplayIndex.Split(';');

                        for (int i = 0; i < arrSplit.Length; i++)
                        {
                            // A non-numeric entry makes int.Parse throw and a repeated value makes
                            // Add throw; both go to the catch block.
                            dicColumnDisplayIndex.Add(int.Parse(arrSplit[i]), i);
                        }

                        // DisplayIndex is assigned in ascending position order. Each assignment
                        // shifts the other columns, so setting 0, 1, 2… in turn yields the saved
                        // order.
                        for (int i = 0; i < dicColumnDisplayIndex.Count; i++)
                        {
                            //暫時解法，資料屬性後來有調整value，但排序檔也要同步變更~
                            if (dataGrid.Columns.Count > i)
                                dataGrid.Columns[dicColumnDisplayIndex[i]].DisplayIndex = i;
                        }
                    }

                    // Reattached only after every column has been placed.
                    dataGrid.ColumnReordered += DataGrid_ColumnReordered;
                }
                catch (Exception ex)
                {
                    WriteLog($@"{ex}", true);
                    // Removing a handler that is not attached has no effect, so remove-then-add
                    // leaves exactly one subscription, wherever the failure happened.
                    dataGrid.ColumnReordered -= DataGrid_ColumnReordered;
                    dataGrid.ColumnReordered += DataGrid_ColumnReordered;
                }
            }));
        }

        /// <summary>
        /// 指示器畫面視窗內，表格欄位functionKey的功能選項勾勾，checkbox部分
        /// </summary>
        private void SetVisibilityMenuItemIndex(MenuItem menuItem, IValueConverter valueConverter)
        {
            // Non-checkable items are treated as submenus and searched recursively. Checkable
            // items are the leaves that get a binding.
            if (!menuItem.IsCheckable)
            {
                foreach (MenuItem menuItemChild in menuItem.Items)
                {
                    SetVisibilityMenuItemIndex(menuItemChild, valueConverter);
                }
            }
            else
            {
                // The binding is to the whole ColumnVisibility member, and the converter receives
                // this item's index as its parameter.
                var bind = new Binding("ColumnVisibility")
                {
                    Source = m_objViewModel,
                    Converter = valueConverter,
                    ConverterParameter = m_iMenuItemCount++,       //指示器打勾項目在顯示表格欄位功能選項中，預設為由第4項(index=3)開始，因為分別有CIV25、PIV25、IV%、HV選項。
                };
                menuItem.SetBinding(MenuItem.IsCheckedProperty, bind);
            };
        }

        /// <summary>
        /// 寫記錄LOG
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="bIsException"></param>
        private void WriteLog(string strMessage = "", bool bIsException = false, [CallerMemberName] string strFunctionName = "")
        {
            // CallerMemberName supplies the calling method's name. The result looks like
            // "[code-key][VTProductInfoView]Method() message".
            VolatilityTrend2Module.WriteLog($@"[{m_strVarietyNameCode}-{m_iUniKey}][{nameof(VTProductInfoView)}]{strFunctionName}() {strMessage}", bIsException);
        }

    }
}
