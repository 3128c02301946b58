/*
 * Hosts one strategy tab of the option lottery screen and keeps the column order of its four grids
 * (strategy, position, order and scanner) in UserSetting.ini. The constructor binds the view to
 * its view model and parent view. The Loaded handler, on the first load only, restores each grid's
 * stored column order and subscribes to its ColumnReordered event. When the user drags a column,
 * the matching handler detaches itself and saves the grid's display indexes as a comma-separated
 * list under the OptionLotteryColumnSetting section. If the stored value changed, it calls the
 * parent's SetAllTab...ColumnOrder method for that grid. The four grids share only the settings
 * file and the parent, each using its own key.
 */
using OptionLottery.ViewModels;
using Prism.Regions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Linq;
using TCoreAPI;


using Newtonsoft.Json;
using I4Framework;
using System.Security.Cryptography;
using Predefine;
using Xceed.Wpf.Toolkit;
using System.Reflection;
using System.Net.NetworkInformation;


namespace OptionLottery.Views
{
    /// <summary>
    /// OpenLotteryView.xaml 的互動邏輯
    /// </summary>
    public partial class OpenLotteryView : UserControl
    {
        public Dictionary<string, string> m_dicData = new Dictionary<string, string>();

        /// <summary>
        /// Single settings file for all four column-order keys, built once from Prop.AppRootPath
        /// when the view is created.
        /// </summary>
        private string m_strFile = Prop.AppRootPath + "UserSetting.ini";

        ContextMenu menu = new ContextMenu();

        object m_objResetToDefaultLock = new object();

        /// <summary>
        /// A ConcurrentQueue lets strings be enqueued and dequeued from different threads without a
        /// separate lock.
        /// </summary>
        public ConcurrentQueue<string> ProfitAndLossQueue = new ConcurrentQueue<string>();

        #region 參數
        public bool m_bIsTradeAPIconnect;//是否有連線交易API
        public int m_intStrategyID;//策略編號
        public string m_strHashCode;
        public string m_strStrategyType;
        public bool m_bIsStart;
        public string m_strAccount;
        public string m_strProduct;
        public string m_strCallOrPut;
        public bool m_bIsOrderPriceCustom;
        public string m_strTarget;
        public bool m_bIsTargetUpOrDownPoint;
        public bool m_bIsVolatilityImplied;
        public bool m_bIsLimitPricePlus;
        public bool m_bIsCloasPosInfoByProfitLimitPricePlus;
        public bool m_bIsTradeDay;

        #endregion

        public OptionLotteryView parent;
        public OpenLotteryViewModel ViewModel;
        public string m_strNowTabName;//TAB名稱

        public Worker_ProfitAndLoss worker_ProfitAndLoss;

        #region 參數
        public OpenLotteryView(OptionLotteryView parent, string strNowTabName)
        {
            InitializeComponent();
            m_strNowTabName = strNowTabName;
            // Taken from the default object hash code, so it usually differs between instances of
            // this view but is not guaranteed unique.
            m_strHashCode = this.GetHashCode().ToString();
            this.parent = parent;
            m_strStrategyType = parent.m_strSelectStratyType;
            // Read with as, so a DataContext set in XAML that is not an OpenLotteryViewModel
            // leaves ViewModel null and the next line throws; InitializeComponent must run first
            // for the DataContext and named controls to exist.
            ViewModel = this.DataContext as OpenLotteryViewModel;
            // The view model gets its parent and strategy type text before SetServiceEvents runs,
            // so anything that call does can already reach them.
            ViewModel.parent = this;
            ViewModel.StrategyTypeText = parent.m_strSelectStratyType;
            ViewModel.SetServiceEvents();
            // The account box starts with no selection (index -1), while the product box starts on
            // its first item before SetProductComboBoxItem is called.
            ComboBox_Account.SelectedIndex = -1;
            ComboBox_Product.SelectedIndex = 0;
            SetProductComboBoxItem();
        }


        public Dictionary<string, OrderDataViewModel> m_dicOrderData = new Dictionary<string, OrderDataViewModel>();
        public Dictionary<string, ScannerDataViewModel> m_dicSannerData = new Dictionary<string, ScannerDataViewModel>();
        /// <summary>
        /// Two-level lookup: an outer string key selects an inner dictionary of report view models,
        /// also keyed by string.
        /// </summary>
        public Dictionary<string, Dictionary<string, ReportDataViewModel>> m_dicReportData = new Dictionary<string, Dictionary<string, ReportDataViewModel>>();
        public Dictionary<string, StrategyDataViewModel> m_dicStrategyData = new Dictionary<string, StrategyDataViewModel>();

        public List<string> m_listAccount = new List<string>();
        bool m_bIsEdit;
        string m_strEditStrategyID;
        public string m_strSelectAccount;
        public Dictionary<string, string> m_dicShowAccount_BrokerID = new Dictionary<string, string>();
        public Dictionary<string, string> m_dicShowAccount_AccountID = new Dictionary<string, string>();

        bool m_FirstLoaded = true;
        List<string> m_listDeleteStrategy = new List<string>();
        /// <summary>
        /// Default product symbol list, kept in this order.
        /// </summary>
        public List<string> m_listProduct = new List<string>() { "TC.O.TWF.TXO.HOT", "TC.O.TWF.TX.HOT" };
        public Dictionary<string, string> m_dicStrategyID_SN = new Dictionary<string, string>();
        bool m_bIsStartTime = true;
        #endregion

        private void MainView_loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // WPF raises Loaded again each time the control re-enters the visual tree, for
                // example when its tab is shown again, so this flag limits restoring and
                // subscribing to the first load.
                if (m_FirstLoaded == true)
                {
                    RestoreStrategyColumnOrder();
                    // RestoreStrategyColumnOrder already re-attaches the handler at its end;
                    // removing it first leaves exactly one subscription, where a bare += would add
                    // a second.
                    DataGrid_Strategy.ColumnReordered -= StrategyColumnReordered;
                    DataGrid_Strategy.ColumnReordered += StrategyColumnReordered;
                    RestorePositionColumnOrder();
                    DataGrid_Position.ColumnReordered -= PositionColumnReordered;
                    DataGrid_Position.ColumnReordered += PositionColumnReordered;
                    RestoreOrderColumnOrder();
                    DataGrid_OrderRecord.ColumnReordered -= OrderColumnReordered;
                    DataGrid_OrderRecord.ColumnReordered += OrderColumnReordered;
                    RestoreScannerColumnOrder();
                    DataGrid_ScannerRecord.ColumnReordered -= ScannerColumnReordered;
                    DataGrid_ScannerRecord.ColumnReordered += ScannerColumnReordered;


                }
                // Cleared after the first pass so later Loaded events skip the restore block.
                m_FirstLoaded = false;
            }
            catch (System.Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                                MethodBase.GetCurrentMethod().Name);
            }
        }

        #region 策略畫面欄位順序控制
        void StrategyColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // Unhooked while the save runs so that a reorder event raised during it does not
                // re-enter this handler; hooked again afterwards.
                DataGrid_Strategy.ColumnReordered -= StrategyColumnReordered;

                // 設定各欄位順序
                SetStrategyColumnOrder();

                DataGrid_Strategy.ColumnReordered += StrategyColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                                MethodBase.GetCurrentMethod().Name);
            }
        }

        void SetStrategyColumnOrder(bool doSave = true)
        {
            try
            {

                // With doSave false this method does nothing; the default true saves with
                // saveAnyway set, so a changed order also reaches the parent.
                if (doSave == true)
                {
                    SaveStrategyColumnSetting(true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                               MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 存放欄位顯示順序
        /// </summary>
        void SaveStrategyColumnSetting(bool saveAnyway = false)
        {
            try
            {
                // Collects the DisplayIndex of every template or text column in collection order,
                // so item k of the list is where column k is shown; three columns displayed third,
                // first and second save as "2,0,1".
                List<int> list = new List<int>();
                foreach (var item in DataGrid_Strategy.Columns)
                {
                    if (item is DataGridTemplateColumn || item is DataGridTextColumn)
                    {
                        list.Add(item.DisplayIndex);
                    }
                }
                string strValue = string.Join<int>(",", list.ToArray());
                bool isChanged = false;
                // Writes only when the stored string differs, so an unchanged order neither
                // rewrites the file nor triggers the parent call below.
                if (Util.ReadString("OptionLotteryColumnSetting", "OptionLottery_StrategyColumnOrder", "", m_strFile, "utf-8", 1024) != strValue)
                {
                    isChanged = true;
                    Util.WriteString("OptionLotteryColumnSetting", "OptionLottery_StrategyColumnOrder", strValue, m_strFile, "utf-8");
                }




                // Both conditions are required: a direct call with the default saveAnyway false
                // updates the file but does not call the parent.
                if (isChanged == true && saveAnyway == true)
                {
                    parent.SetAllTabStrategyColumnOrder();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                                MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// 還原欄位顯示順序
        /// </summary>
        public void RestoreStrategyColumnOrder()
        {
            try
            {
                // Detached while display indexes are set, so restoring is not saved back as if the
                // user had moved a column; re-attached at the end of the try block.
                DataGrid_Strategy.ColumnReordered -= StrategyColumnReordered;
                string strInfo = Util.ReadString("OptionLotteryColumnSetting", "OptionLottery_StrategyColumnOrder", "", m_strFile, "utf-8", 1024);
                // An empty value, which is the read default when the key is missing, leaves the
                // XAML column order as it is.
                if (strInfo != "")
                {
                    string[] strAry = strInfo.Split(',');
                    // Inverts the saved list into indexAry[display position] = column index; for
                    // "2,0,1" this sets indexAry[2]=0, indexAry[0]=1 and indexAry[1]=2, giving
                    // {1,2,0}.
                    int[] indexAry = new int[strAry.Length];
                    for (int i = 0; i < strAry.Length; i++)
                    {
                        int index = 0;
                        // A part that fails to parse gives 0, and a value outside 0 to length-1
                        // throws on the array write, which the catch below logs.
                        int.TryParse(strAry[i], out index);
                        indexAry[index] = i;
                    }

                    // Positions are assigned in ascending order so each column lands in its final
                    // slot; for {1,2,0}, column 1 goes to 0, column 2 to 1 and column 0 to 2,
                    // reproducing "2,0,1".
                    for (int i = 0; i < indexAry.Length; i++)
                    {
                        DataGrid_Strategy.Columns[indexAry[i]].DisplayIndex = i;
                    }
                }
                DataGrid_Strategy.ColumnReordered += StrategyColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                                MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion

        #region 持倉回報畫面欄位順序控制
        void PositionColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // Same pattern as the strategy grid: the handler is unhooked while
                // SetPositionColumnOrder saves, then hooked again.
                DataGrid_Position.ColumnReordered -= PositionColumnReordered;

                // 設定各欄位順序
                SetPositionColumnOrder();

                DataGrid_Position.ColumnReordered += PositionColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                                MethodBase.GetCurrentMethod().Name);
            }
        }

        void SetPositionColumnOrder(bool doSave = true)
        {
            try
            {

                // The default doSave true passes saveAnyway true, so a changed position-grid order
                // is pushed to the parent.
                if (doSave == true)
                {
                    SavePositionColumnSetting(true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                               MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 存放欄位顯示順序
        /// </summary>
        void SavePositionColumnSetting(bool saveAnyway = false)
        {
            try
            {
                // Saved in the same format as the strategy grid: the display index of each
                // template or text column in collection order.
                List<int> list = new List<int>();
                foreach (var item in DataGrid_Position.Columns)
                {
                    if (item is DataGridTemplateColumn || item is DataGridTextColumn)
                    {
                        list.Add(item.DisplayIndex);
                    }
                }
                string strValue = string.Join<int>(",", list.ToArray());
                bool isChanged = false;
                // Compared against the stored OptionLottery_PositionColumnOrder value first, so
                // the file and parent are touched only on a real change.
                if (Util.ReadString("OptionLotteryColumnSetting", "OptionLottery_PositionColumnOrder", "", m_strFile, "utf-8", 1024) != strValue)
                {
                    isChanged = true;
                    Util.WriteString("OptionLotteryColumnSetting", "OptionLottery_PositionColumnOrder", strValue, m_strFile, "utf-8");
                }




                // Calls the parent's position-grid method only for a changed order requested with
                // saveAnyway.
                if (isChanged == true && saveAnyway == true)
                {
                    parent.SetAllTabPositionColumnOrder();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                                MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// 還原欄位顯示順序
        /// </summary>
        public void RestorePositionColumnOrder()
        {
            try
            {
                // Unhooked so that applying the stored order is not saved again as a user reorder.
                DataGrid_Position.ColumnReordered -= PositionColumnReordered;
                string strInfo = Util.ReadString("OptionLotteryColumnSetting", "OptionLottery_PositionColumnOrder", "", m_strFile, "utf-8", 1024);
                if (strInfo != "")
                {
                    string[] strAry = strInfo.Split(',');
                    int[] indexAry = new int[strAry.Length];
                    // Builds the same inverse map as the strategy grid: each parsed display index
                    // points back to its column number, and unparseable parts count as 0.
                    for (int i = 0; i < strAry.Length; i++)
                    {
                        int index = 0;
                        int.TryParse(strAry[i], out index);
                        indexAry[index] = i;
                    }

                    // Assigns display positions 0, 1, 2 and so on in order, so each position-grid
                    // column ends up where it was saved.
                    for (int i = 0; i < indexAry.Length; i++)
                    {
                        DataGrid_Position.Columns[indexAry[i]].DisplayIndex = i;
                    }
                }
                DataGrid_Position.ColumnReordered += PositionColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                                MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion

        #region 委託回報畫面欄位順序控制
        void OrderColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // The order-record grid follows the same unhook, save and rehook sequence as the
                // other grids.
                DataGrid_OrderRecord.ColumnReordered -= OrderColumnReordered;

                // 設定各欄位順序
                SetOrderColumnOrder();

                DataGrid_OrderRecord.ColumnReordered += OrderColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                                MethodBase.GetCurrentMethod().Name);
            }
        }

        void SetOrderColumnOrder(bool doSave = true)
        {
            try
            {

                // doSave false skips saving entirely; the default saves and allows the parent
                // notification.
                if (doSave == true)
                {
                    SaveOrderColumnSetting(true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                               MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 存放欄位顯示順序
        /// </summary>
        void SaveOrderColumnSetting(bool saveAnyway = false)
        {
            try
            {
                // Only template and text columns are recorded, in collection order, one display
                // index each.
                List<int> list = new List<int>();
                foreach (var item in DataGrid_OrderRecord.Columns)
                {
                    if (item is DataGridTemplateColumn || item is DataGridTextColumn)
                    {
                        list.Add(item.DisplayIndex);
                    }
                }
                string strValue = string.Join<int>(",", list.ToArray());
                bool isChanged = false;
                // Uses its own key, OptionLottery_OrderColumnOrder, so this grid's order is stored
                // apart from the others.
                if (Util.ReadString("OptionLotteryColumnSetting", "OptionLottery_OrderColumnOrder", "", m_strFile, "utf-8", 1024) != strValue)
                {
                    isChanged = true;
                    Util.WriteString("OptionLotteryColumnSetting", "OptionLottery_OrderColumnOrder", strValue, m_strFile, "utf-8");
                }




                // Calls parent.SetAllTabOrderColumnOrder only when the stored string actually
                // changed and saveAnyway is set.
                if (isChanged == true && saveAnyway == true)
                {
                    parent.SetAllTabOrderColumnOrder();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                                MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// 還原欄位顯示順序
        /// </summary>
        public void RestoreOrderColumnOrder()
        {
            try
            {
                // Detached before the DisplayIndex assignments below and re-attached once they
                // finish.
                DataGrid_OrderRecord.ColumnReordered -= OrderColumnReordered;
                string strInfo = Util.ReadString("OptionLotteryColumnSetting", "OptionLottery_OrderColumnOrder", "", m_strFile, "utf-8", 1024);
                if (strInfo != "")
                {
                    // For a stored "1,2,0", the inverse map becomes {2,0,1}, so column 2 is shown
                    // first, then column 0, then column 1.
                    string[] strAry = strInfo.Split(',');
                    int[] indexAry = new int[strAry.Length];
                    for (int i = 0; i < strAry.Length; i++)
                    {
                        int index = 0;
                        int.TryParse(strAry[i], out index);
                        indexAry[index] = i;
                    }

                    // Ascending assignment of display positions reproduces the saved order column
                    // by column.
                    for (int i = 0; i < indexAry.Length; i++)
                    {
                        DataGrid_OrderRecord.Columns[indexAry[i]].DisplayIndex = i;
                    }
                }
                DataGrid_OrderRecord.ColumnReordered += OrderColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                                MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion

        #region 觸價回報畫面欄位順序控制
        void ScannerColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // The scanner grid uses the same unhook, save and rehook sequence as the other
                // three grids.
                DataGrid_ScannerRecord.ColumnReordered -= ScannerColumnReordered;

                // 設定各欄位順序
                SetScannerColumnOrder();

                DataGrid_ScannerRecord.ColumnReordered += ScannerColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                                MethodBase.GetCurrentMethod().Name);
            }
        }

        void SetScannerColumnOrder(bool doSave = true)
        {
            try
            {

                // The default doSave true saves the scanner grid and lets a changed order reach
                // the parent.
                if (doSave == true)
                {
                    SaveScannerColumnSetting(true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                               MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 存放欄位顯示順序
        /// </summary>
        void SaveScannerColumnSetting(bool saveAnyway = false)
        {
            try
            {
                // Records the display index of each template or text column of the scanner grid,
                // in collection order.
                List<int> list = new List<int>();
                foreach (var item in DataGrid_ScannerRecord.Columns)
                {
                    if (item is DataGridTemplateColumn || item is DataGridTextColumn)
                    {
                        list.Add(item.DisplayIndex);
                    }
                }
                string strValue = string.Join<int>(",", list.ToArray());
                bool isChanged = false;
                // Rewrites OptionLottery_ScannerColumnOrder only when it differs from the new
                // comma-separated value.
                if (Util.ReadString("OptionLotteryColumnSetting", "OptionLottery_ScannerColumnOrder", "", m_strFile, "utf-8", 1024) != strValue)
                {
                    isChanged = true;
                    Util.WriteString("OptionLotteryColumnSetting", "OptionLottery_ScannerColumnOrder", strValue, m_strFile, "utf-8");
                }




                // The parent's scanner-grid method runs only for a changed order saved with
                // saveAnyway true.
                if (isChanged == true && saveAnyway == true)
                {
                    parent.SetAllTabScannerColumnOrder();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                                MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// 還原欄位顯示順序
        /// </summary>
        public void RestoreScannerColumnOrder()
        {
            try
            {
                // Detached so the restored order below is not written back as a user change.
                DataGrid_ScannerRecord.ColumnReordered -= ScannerColumnReordered;
                string strInfo = Util.ReadString("OptionLotteryColumnSetting", "OptionLottery_ScannerColumnOrder", "", m_strFile, "utf-8", 1024);
                // A missing key reads as empty and keeps the scanner grid in its XAML order.
                if (strInfo != "")
                {
                    string[] strAry = strInfo.Split(',');
                    int[] indexAry = new int[strAry.Length];
                    for (int i = 0; i < strAry.Length; i++)
                    {
                        // The same inversion as the other grids: each parsed value becomes a slot
                        // in indexAry holding its column number, with unparseable parts treated as
                        // 0.
                        int index = 0;
                        int.TryParse(strAry[i], out index);
                        indexAry[index] = i;
                    }

                    // Places the scanner columns at display positions 0 upward, matching the saved
                    // list.
                    for (int i = 0; i < indexAry.Length; i++)
                    {
                        DataGrid_ScannerRecord.Columns[indexAry[i]].DisplayIndex = i;
                    }
                }
                DataGrid_ScannerRecord.ColumnReordered += ScannerColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,
                                MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion

    }
}
