/*
 * Hosts the product-information DataGrid and keeps its column layout in step with a shared
 * user-settings file. Column visibility and column order are read from that file when the view is
 * built and again whenever a publish arrives on either of two event platforms fetched by fixed
 * names. When the user drags a column, the new order is written back to the file and published, so
 * every subscriber reloads it. Initialization, settings and disposal are passed to the view model
 * taken from the XAML DataContext; the view itself only adjusts one column header and closes popup
 * menus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VolCurveManager.Utilities;
using VolCurveManager.Services;
using VolCurveManager.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Interfaces.Infrastructure;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.ChartModifiers;
using Newtonsoft.Json.Linq;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Data;
using Microsoft.Win32;
using SciChart.Charting.Model.ChartData;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

namespace VolCurveManager.Views
{
    public partial class ProductInfoView : UserControl
    {
        #region Private Members

        /// <summary>
        /// ViewModel
        /// </summary>
        public ProductInfoViewModel m_objViewModel;

        /// <summary>
        /// m_iUniKey
        /// </summary>
        private int m_iUniKey;

        /// <summary>
        /// Both platforms are fetched in the constructor by fixed names. Publishing on the
        /// display-index platform is how a reorder made in this grid reaches
        /// OnRefreshColumnDisplayIndex.
        /// </summary>
        private IEventPlatform m_objColumnVisibilityChangedEventPlatform;
        private IEventPlatform m_objColumnDisplayIndexChangedEventPlatform;

        #endregion
        #region Public Members

        /// <summary>
        /// m_strVarietyNameCode
        /// </summary>
        private String m_strVarietyNameCode = "";

        #endregion

        #region Constructor

        public ProductInfoView()
        {
            InitializeComponent();
            // The view model is the instance declared as DataContext in XAML. The as-cast gives
            // null if the DataContext is of another type.
            m_objViewModel = this.DataContext as ProductInfoViewModel;
            m_objColumnVisibilityChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform("VolCurveManager.ProductInfoColumnVisibilityChanged");
            m_objColumnVisibilityChangedEventPlatform.Subscribe(OnRefreshColumnVisibility);
            m_objColumnDisplayIndexChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform("VolCurveManager.ProductInfoColumnDisplayIndexChanged");
            m_objColumnDisplayIndexChangedEventPlatform.Subscribe(OnRefreshColumnDisplayIndex);
            // The reorder handler is attached here and is later detached and reattached by
            // OnRefreshColumnDisplayIndex while it applies a stored order.
            dataGrid.ColumnReordered += new EventHandler<DataGridColumnEventArgs>(DataGrid_ColumnReordered);
            // Calling both refresh handlers directly applies the saved visibility and order as
            // soon as the view is built. Neither handler reads its argument, so null is passed.
            OnRefreshColumnVisibility(null);
            OnRefreshColumnDisplayIndex(null);

        }

        #endregion

        #region Public Function
        /// <summary>
        /// 初始化 ClassTypeInfo UniKey
        /// </summary>
        /// <param name="objInfo"></param>
        /// <param name="iUniKey"></param>
        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            // Each guard logs and returns before anything is stored, so the view model is not
            // initialised and log lines keep an empty code and a zero key.
            if (objInfo == null)
            {
                WriteLog("ClassTypeInfo is null", false);
                return;
            }
            else if (objInfo.SymbolInfoHashSet == null)
            {
                WriteLog("SymbolInfoHashSet is null", false);
                return;
            }
            else if (objInfo.SymbolInfoHashSet.Count == 0)
            {
                WriteLog("SymbolInfoHashSet count is 0", false);
                return;
            }
            m_strVarietyNameCode = objInfo.Code;
            m_iUniKey = iUniKey;
            m_objViewModel.Initial(objInfo, iUniKey);
            // The header choice depends only on the first symbol the set enumerates.
            var objSymbol = objInfo.SymbolInfoHashSet.First();
            string strUnderlying = TCoreAPI.Util.GetUnderlying(objSymbol.Symbol);
            // Column 3's header is replaced only when the grid has more than four columns. The
            // work is posted to the application dispatcher, so it runs on the UI thread after
            // Initial returns. An underlying containing ".S." selects the UnderlingF text; any
            // other underlying selects Underling.
            if (dataGrid.Columns.Count > 4)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (strUnderlying.Contains(".S."))
                    {
                        dataGrid.Columns[3].Header = VolCurveManagerModule.m_objLanguageSupport.GetString("VolCurveManager.UnderlingF");
                    }
                    else
                    {
                        dataGrid.Columns[3].Header = VolCurveManagerModule.m_objLanguageSupport.GetString("VolCurveManager.Underling");
                    }
                }
                ));
            }
        }

        /// <summary>
        /// 取得User Setting
        /// </summary>
        /// <returns></returns>
        public DataObject GetSetting()
        {
            return m_objViewModel.GetSetting();
        }

        /// <summary>
        /// 設定User Setting
        /// </summary>
        /// <returns></returns>
        public void SetSetting(DataObject objSetting)
        {
            m_objViewModel.SetSetting(objSetting);
        }

        /// <summary>
        /// 關閉時呼叫。
        /// </summary>
        /// <param name="bIsWidgetClose">判斷目前是否視為All Close</param>
        /// <returns></returns>
        public void Dispose(bool bIsWidgetClose)
        {
            m_objViewModel.Dispose(bIsWidgetClose);
        }

        #endregion

        #region Private Function

        /// <summary>
        /// 紀錄DataGrid欄位順序
        /// </summary>
        private void DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // Indexes are listed in column-collection order, so a saved "0;2;1" means the
                // second column is shown last and the third column is shown second.
                List<int> arrColumnDisplayIndex = new List<int>();
                foreach (DataGridColumn objColumn in dataGrid.Columns)
                {
                    arrColumnDisplayIndex.Add(objColumn.DisplayIndex);
                }
                TCoreAPI.Util.WriteString("VolCurveManager", "ColumnDisplayIndex", string.Join(";", arrColumnDisplayIndex), GlobalDefine.USER_SETTING_PATH);
                // The publish comes after the write so subscribers, including this view's own
                // OnRefreshColumnDisplayIndex, read the new string.
                m_objColumnDisplayIndexChangedEventPlatform.Publish();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 收到Setting changed通知，更新DataGrid欄位顯示
        /// </summary>
        /// <param name="obj"></param>
        private void OnRefreshColumnVisibility(object obj)
        {
            try
            {
                var arrDataGirdColumn = dataGrid.Columns;
                // An empty value means nothing has been saved, and the columns keep their XAML
                // visibility.
                string strValue = TCoreAPI.Util.ReadString("VolCurveManager", "ColumnVisibility", "", GlobalDefine.USER_SETTING_PATH);
                if (strValue != "")
                {
                    List<string> arrColumnVisibility = new List<string>(strValue.Split(';'));
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        int iIndex;
                        // Entry i controls column i. Entries beyond the column count are skipped,
                        // and columns without an entry are left as they are. Only the exact text
                        // "True" shows a column, and the view model's ColumnVisibility slot
                        // receives the parsed value.
                        for (iIndex = 0; iIndex < arrColumnVisibility.Count; iIndex++)
                        {
                            if (arrDataGirdColumn.Count > iIndex)
                            {
                                arrDataGirdColumn[iIndex].Visibility = arrColumnVisibility[iIndex] == "True" ? Visibility.Visible : Visibility.Collapsed;
                                m_objViewModel.ColumnVisibility[iIndex] = bool.Parse(arrColumnVisibility[iIndex]);
                            }
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 收到Setting changed通知，更新DataGrid欄位順序
        /// </summary>
        /// <param name="obj"></param>
        private void OnRefreshColumnDisplayIndex(object obj)
        {
            // Reading the setting and applying the order both run on the dispatcher, so they
            // happen after the constructor or the publishing handler returns.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var arrDataGirdColumn = dataGrid.Columns;
                    string strValue = TCoreAPI.Util.ReadString("VolCurveManager", "ColumnDisplayIndex", "", GlobalDefine.USER_SETTING_PATH);
                    // The save-and-publish handler is detached while the stored order is applied
                    // and is reattached at the end. This stops the applied order from being saved
                    // and published again.
                    dataGrid.ColumnReordered -= new EventHandler<DataGridColumnEventArgs>(DataGrid_ColumnReordered);
                    if (strValue != "")
                    {
                        Dictionary<int, int> arrColumnDisplayIndex = new Dictionary<int, int>();
                        string[] aryConfigText = strValue.Split(';');
                        for (int iIndex = 0; iIndex < aryConfigText.Length; iIndex++)
                        {
                            // The dictionary maps each saved display index to its column position.
                            // For "2;0;1" it holds 2→0, 0→1 and 1→2. A repeated index makes Add
                            // throw, and the exception is logged below.
                            arrColumnDisplayIndex.Add(int.Parse(aryConfigText[iIndex]), iIndex);
                        }

                        // Positions are assigned in ascending order, because each DisplayIndex
                        // assignment shifts the other columns. For "2;0;1", column 1 gets 0,
                        // column 2 gets 1 and column 0 gets 2.
                        for (int iIndex = 0; iIndex < arrColumnDisplayIndex.Count; iIndex++)
                        {
                            if (dataGrid.Columns.Count > iIndex)
                                dataGrid.Columns[arrColumnDisplayIndex[iIndex]].DisplayIndex = iIndex;
                        }
                    }
                    dataGrid.ColumnReordered += new EventHandler<DataGridColumnEventArgs>(DataGrid_ColumnReordered);
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            }
            ));
        }


        /// <summary>
        /// 寫入VolCurveManager Widgets Log
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bIsException"></param>
        /// <param name="strCallerName"></param>
        private void WriteLog(String strMsg = "", bool bIsException = false, [CallerMemberName] String strCallerName = "")
        {
            // The caller's member name is filled in by the compiler. For code "ABC" and key 3, a
            // call from Initial logs "[ABC-3][ProductInfoView]Initial() message".
            VolCurveManagerModule.WriteLog($@"[{m_strVarietyNameCode}-{m_iUniKey}][{this.GetType().Name}]" + $@"{strCallerName}() {strMsg}", bIsException);
        }

        /// <summary>
        /// 點到下一層選單，另一層直接關閉Popup
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            //MenuItem為在Popup內，向上找兩層為Popup
            Popup objPopup = (((sender as MenuItem).Parent as StackPanel).Parent as Popup);
            // The popup is found by climbing two parents, from the MenuItem to its StackPanel to
            // the Popup. If the second parent is not a Popup, the as-cast yields null and nothing
            // is closed.
            if (objPopup != null)
                objPopup.IsOpen = false;
        }

        #endregion
    }
}
